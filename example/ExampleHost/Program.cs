using System;
using System.Reflection;
using RENRALIO.ECSystem.Configuration;
using RENRALIO.ECSystem.Extensibility;

namespace ExampleHost
{
    /// <summary>
    /// A short host application: it starts the framework the way a host does, from the ecom.config
    /// beside it, and prints what it loaded.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the framework and prints the extension assemblies that ecom.config listed.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "serve")
            {
                return RemoteModes.Serve(args[1]);
            }
            if (args.Length >= 2 && args[0] == "client")
            {
                return RemoteModes.Client(args[1]);
            }

            Console.WriteLine("Configuration: " + ConfigurationRoot.ResolvePath("ecom.config"));
            ExtensionDirectory.Initialize();
            foreach (Assembly assembly in ExtensionDirectory.GetAssemblies())
            {
                Console.WriteLine("Loaded extension assembly: " + assembly.GetName().Name);
            }

            ExtensionDirectory.Shutdown();
            return 0;
        }
    }
}
