using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace RENRALIO.Tests.Remote
{
    /// <summary>
    /// The example host running in a child process (its serve or client mode), with the
    /// environment of the tests (MONO_IOMAP, Path): the lines it prints, a line typed into it, and
    /// its end. Dispose kills it if it still runs.
    /// </summary>
    internal sealed class ExampleHostProcess : IDisposable
    {
        /// <summary>The longest wait for a line or an exit.</summary>
        private static readonly TimeSpan s_wait = TimeSpan.FromSeconds(60);

        private readonly Process m_process;
        private readonly List<string> m_lines = new List<string>();

        /// <summary>
        /// Starts the example host built beside the tests with the given arguments.
        /// </summary>
        public ExampleHostProcess(string arguments)
        {
            // The example's output lies where the tests' does, under its own project name: beside
            // them under a scratch root, in example/ExampleHost/bin in the tree.
            string folder = AppDomain.CurrentDomain.BaseDirectory.Replace("Backend.Tests", "ExampleHost")
                .Replace(Path.Combine("tests", "ExampleHost"), Path.Combine("example", "ExampleHost"));
            ProcessStartInfo start = new ProcessStartInfo("mono", "ExampleHost.exe " + arguments);
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            m_process = new Process();
            m_process.StartInfo = start;
            m_process.OutputDataReceived += Received;
            m_process.ErrorDataReceived += Received;
            m_process.Start();
            m_process.BeginOutputReadLine();
            m_process.BeginErrorReadLine();
        }

        /// <summary>
        /// Waits for a printed line that starts with the text and returns it.
        /// </summary>
        public string WaitForLine(string start)
        {
            lock (m_lines)
            {
                DateTime end = DateTime.Now + s_wait;
                string line;
                while ((line = m_lines.FirstOrDefault(printed => printed.StartsWith(start))) == null)
                {
                    Assert.True(DateTime.Now < end, "No line '" + start + "...' came; the process printed:\n" + string.Join("\n", m_lines));
                    Monitor.Wait(m_lines, 500);
                }
                return line;
            }
        }

        /// <summary>
        /// Types a line into the process.
        /// </summary>
        public void WriteLine(string line)
        {
            m_process.StandardInput.WriteLine(line);
            m_process.StandardInput.Flush();
        }

        /// <summary>
        /// Waits for the process to end and returns its exit code.
        /// </summary>
        public int WaitForExit()
        {
            Assert.True(m_process.WaitForExit((int)s_wait.TotalMilliseconds), "The process did not end.");
            m_process.WaitForExit();
            return m_process.ExitCode;
        }

        public void Dispose()
        {
            if (!m_process.HasExited)
            {
                m_process.Kill();
                m_process.WaitForExit();
            }
            m_process.Dispose();
        }

        private void Received(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                lock (m_lines)
                {
                    m_lines.Add(e.Data);
                    Monitor.PulseAll(m_lines);
                }
            }
        }
    }
}
