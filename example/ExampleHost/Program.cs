using System;
using System.IO;
using System.Reflection;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Configuration;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace ExampleHost
{
    /// <summary>
    /// A short host application: it starts the framework the way a host does, from the ecom.config
    /// beside it, opens a connection to a repository folder, runs a query and closes the connection.
    /// </summary>
    public static class Program
    {
        /// <summary>The plug-in id of the stand-in repository plug-in that ecom.config lists.</summary>
        internal const string PLUGIN_ID = "StandInRepository";

        /// <summary>
        /// Usage: ExampleHost.exe [repository folder] [class name [property value]]. The folder
        /// defaults to the sample repository beside the program.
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

            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleRepository"));
            int result = 0;
            try
            {
                ECSession session = SessionManager.CreateSession(false, null);
                RepositoryConnectionService connections = RepositoryConnectionServiceFactory.GetService();
                RepositoryConnection connection = connections.Open(session, PLUGIN_ID, folder, null, null);
                Console.WriteLine("Opened " + connection + ", state " + connections.GetState(connection, null));
                if (args.Length > 1)
                {
                    RunQuery(connection, args[1], args.Length > 3 ? args[2] : null, args.Length > 3 ? args[3] : null);
                }
                connections.Close(connection, null);
                Console.WriteLine("Closed " + connection);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed: " + e.GetType().Name + ": " + e.Message);
                result = 1;
            }

            ExtensionDirectory.Shutdown();
            return result;
        }

        /// <summary>
        /// Queries the instances of a class of the repository's schemas, polymorphically, where a
        /// property equals a value when one is given, and prints them.
        /// </summary>
        private static void RunQuery(RepositoryConnection connection, string className, string propertyName, string value)
        {
            PersistenceService persistence = PersistenceServiceFactory.GetService();
            foreach (ICCFWork schema in persistence.GetConnectionSchemas(connection))
            {
                if (schema.GetClass(className) == null)
                {
                    continue;
                }

                ECQuery query = QueryHelper.CreateQuery(schema, true, true, className);
                if (propertyName != null)
                {
                    QueryHelper.WherePropertyExpressions(query, propertyName, RelationalOperator.EQ, value);
                }

                int count = 0;
                using (QueryResults results = persistence.ExecuteQuery(connection, query))
                {
                    foreach (ICCLInstance instance in results)
                    {
                        Console.WriteLine("  " + instance.ClassDefinition.Name + " " + instance.InstanceId);
                        foreach (IECPropertyValue propertyValue in instance)
                        {
                            Console.WriteLine("    " + propertyValue.AccessString + " = " + propertyValue.StringValue);
                        }
                        count++;
                    }
                }
                Console.WriteLine(count + " instance(s) of " + schema.Name + ":" + className);
                return;
            }
            Console.WriteLine("No schema of the repository has a class " + className);
        }
    }
}
