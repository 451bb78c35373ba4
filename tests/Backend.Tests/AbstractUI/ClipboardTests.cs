using System.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem.Session;
using Xunit;

namespace RENRALIO.Tests.AbstractUI
{
    /// <summary>
    /// Cut, copy and paste are handed to the clipboard extensions the host registered.
    /// </summary>
    public class ClipboardTests
    {
        /// <summary>
        /// Each registered extension gets every cut, copy and paste with the caller's arguments,
        /// in registration order; an unregistered one gets nothing more.
        /// </summary>
        [Fact]
        public void CutCopyAndPasteReachTheRegisteredExtensions()
        {
            AUIClipboardManager manager = AUIClipboardManager.GetInstance();
            CallLog log = new CallLog();
            RecordingClipboard first = new RecordingClipboard("first", log);
            RecordingClipboard second = new RecordingClipboard("second", log);
            ECSession session = SessionManager.CreateSession(false, null);
            manager.RegisterExtension(first);
            manager.RegisterExtension(second);
            try
            {
                manager.OnCut(new ClipboardEventArgs(session, "a", new Hashtable()));
                manager.OnCopy(new ClipboardEventArgs(session, "b", new Hashtable()));
                manager.UnregisterExtension(first);
                manager.OnPaste(new ClipboardEventArgs(session, "c", new Hashtable()));

                Assert.Equal(new[] { "first:cut:a", "second:cut:a", "first:copy:b", "second:copy:b", "second:paste:c" }, log.Calls);
            }
            finally
            {
                manager.UnregisterExtension(first);
                manager.UnregisterExtension(second);
            }
        }
    }
}
