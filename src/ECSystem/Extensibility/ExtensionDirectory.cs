using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Configuration;
using RENRALIO.ECSystem.Logging;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.Exceptions;
using RENRALIO.ExtensionDiscovery;
using RENRALIO.General;
using RENRALIO.Logging;
using RENRALIO.Serialization;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.ECSystem.Extensibility
{
    /// <summary>
    /// Provides an interface for querying available assemblies and their 
    /// implementations of supported types and interfaces.
    /// </summary>
    public static class ExtensionDirectory
    {
        // The map is from an interface type to a list of implementing types.
        // The types need to be present to work on virtual machines to load 
        // types or instantiate instances.
        static Dictionary<Type, List<Type>> m_interfaceMap = new Dictionary<Type, List<Type>>();

        // The map is from a fully qualified path to the assembly found at the location.
        // The path could resolve to a directory name instead of the actual file in the case
        // where a type of assembly reference was made.
        // Distinct paths will consistently handle different assemblies but may still need to
        // be mapped to different locations.
        static Dictionary<string, Assembly> m_loadMap = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        // Map of loaded assemblies by assembly name only
        static Dictionary<string, Assembly> m_loadNameMap = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        /// The map shared types that are not fully loaded/registered in extension directory
        static Dictionary<Type, object> m_sharedTypeMap = new Dictionary<Type,object>();

        static List<string> m_supportingPaths = new List<string>();
        static List<string> m_suppressResolveList = new List<string>();
        /// <summary>
        /// This resets the maps and the flag only. The resolve handler, the serializer settings and
        /// the recorded service hosts stay in place, and the next Initialize adds the handler and
        /// serializer settings again.
        /// </summary>
        internal static void ClearForTestingPurposes()
        {
            lock (m_clearMutexLock)
            {
                m_bInitialized = false;
                m_interfaceMap.Clear();
                m_loadMap.Clear();
                m_loadNameMap.Clear();
                m_sharedTypeMap.Clear();
                m_supportingPaths.Clear();
                m_suppressResolveList.Clear();
            }
        }


        /// <summary>
        /// If this config variable is true, then a client must explicitly call 'Initialize' before 
        /// doing anything dynamic with ECOM. Otherwise, the code will implicitly initialize.
        /// </summary>
        private const string SYSTEM_NAMESPACE = "System";
        private const string INITIALIZATION_CONFIG_VAR = "EC_ExplicitInitializationRequired";
        private static object m_initializationMutexLock = new object();
        private static object m_clearMutexLock = new object();

        /// <summary>
        /// Provides synchronized access to the registered extension load of dlls
        /// </summary>
        /// <param name="assemblyPath">Path of the loaded assembly</param>
        /// <returns>assembly loaded</returns>
        public static Assembly LoadExtension(string assemblyPath)
        {
            Assembly loadedAssembly = LoadExtensionAssembly(assemblyPath, null);
            
            // The lookup passes false, so only shared instances that already exist are told about
            // the new extension. No new instances are constructed for it.
            IRefreshOnExtensionRegistration[] objs = (IRefreshOnExtensionRegistration[]) GetSharedImplementationsOfType(typeof(IRefreshOnExtensionRegistration), false).ToArray(typeof(IRefreshOnExtensionRegistration));
            foreach (IRefreshOnExtensionRegistration obj in objs)
            {
                obj.OnExtensionRegistered();   
            }
            // Event hooks are requested again after every load. Shared handlers that already exist
            // come back as the same cached instances.
            RegisterGlobalEventHooks();

            return loadedAssembly;
        }

        private static void RegisterGlobalEventHooks()
        {
            IEventHookHandler[] objs = (IEventHookHandler[]) GetSharedImplementationsOf(typeof(IEventHookHandler));
            if (objs == null || objs.Length == 0)
                return;

            foreach (IEventHookHandler obj in objs)
            {
                EventHookManager.RegisterEventHook(obj);
            }
        }

        /// <summary>
        /// Initializes the extension manager to load clients and bind to remote servers.
        /// </summary>
        public static void Initialize()
        {
            // don't bother getting the lock if we know we've already initialized
            if (m_bInitialized) return;

            lock (m_initializationMutexLock)
            {
                // recheck again within the mutex lock
                if (m_bInitialized) return;
                // The flag is set before any loading starts, not after it. Code reached during
                // loading calls EnforceInitialized (through AddInterfaceImplementation and
                // GetSharedImplementationsOfType) and TryImplicitInitialize, and those calls must
                // see true. Otherwise they would throw or re-enter Initialize. This also means
                // that a failure caught below still leaves the directory marked initialized, so
                // Initialize is never retried.
                m_bInitialized = true;

                try
                {
                    // Always load the system extensions
                    AppDomain.CurrentDomain.AssemblyResolve += SupportingPathResolveHandler;
                    // CCLNet.dll is loaded first and without the must-exist flag, so its extension
                    // types are mapped before any configured extension.
                    LoadSystemAssembly("CCLNet.dll");                  
                    // The probing folders from the application configuration file are added to the
                    // process Path before the extensions load, so native dependencies in those
                    // folders can be found.
                    ApplyProbingPath(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

                    XmlNodeList extensions = ConfigurationRoot.SelectNodes("./Extensions/Extension");
                    if (null != extensions)
                    {
                        foreach (XmlNode node in extensions)
                        {
                            // SelectNodes already limits the result to Extension elements. This
                            // check and the assemblyPath check skip any node without a path, with
                            // no error.
                            if (node.LocalName != "Extension") continue;
                            if (node.Attributes["assemblyPath"] == null) continue;

                            // Supporting paths are registered before their extension assembly is
                            // loaded. This lets the resolve handler find that extension's
                            // dependencies during the load.
                            if (node.Attributes["supportingPathList"] != null)
                            {
                                AddSupportingPaths(node.Attributes["supportingPathList"].Value);
                            }

                            LoadExtensionAssembly(node.Attributes["assemblyPath"].Value, node);
                        }
                    }

                    // Assemblies found by discovery are loaded with bMustExist set to false, after
                    // the configured ones. An assembly already loaded from configuration is reused
                    // through GetLoadedAssembly rather than loaded again.
                    IList<string> extensionPaths = SearchManager.FindExtensions(EXTENSION_DISCOVERY_CATEGORY, EXTENSION_DISCOVERY_COMPATIBILITY, null, true);
                    if (extensionPaths != null)
                    {
                        foreach (string extensionPath in extensionPaths)
                        {
                            LoadExtensionAssembly(extensionPath, null, false);
                        }
                    }

                    Logger.Instance.info("Extension interfaces initialized");
                    // The per-interface dump builds strings for every mapping, so it only runs
                    // when debug logging is on.
                    if (Logger.Instance.isSeverityEnabled(SEVERITY.DEBUG))
                    {
                        foreach (KeyValuePair<Type, List<Type>> entry in m_interfaceMap)
                        {
                            if (entry.Value == null || entry.Value.Count == 0 || entry.Key == null)
                                continue;

                            Logger.Instance.debug("Types implementing: '{0}': {1}", entry.Key.Name, 
                                string.Join(", ", entry.Value.Select(t => t.Name)));
                        }

                        if (m_supportingPaths != null && m_supportingPaths.Count > 0)
                        {
                            Logger.Instance.debug("Supporting extension paths: {0}", string.Join(",\n ", m_supportingPaths));
                        }
                    }
                    
                    // execute global event hooks
                    RegisterGlobalEventHooks();

                    // initialize ccl libary
                    CCLObj.CCLObj.Initialize();

                    // Configure the dynamic assembly replacement
                    ConfigureDynamicXmlSerializer();

                    // This needs to go last on the init because it can create new extensions
                    ExtensionDirectoryLoadedEvent e = new ExtensionDirectoryLoadedEvent(m_loadMap.Values, m_interfaceMap.Keys, m_supportingPaths);
                    // Handlers of this event may register further extensions. Raising it last
                    // means they see a fully populated map and a configured serializer.
                    e.Trigger(false);
                }
                catch (Exception exn)
                {
                    // Any failure stops the remaining steps. Extensions loaded so far stay
                    // registered.
                    string sError = "Failed to initialize extension directory\n" + exn;                    
                    // Creating an event log source needs administrative rights. Any failure while
                    // writing to the event log is swallowed so that the logger below still
                    // receives the error.
                    try
                    {
                        if (!EventLog.SourceExists("ECOM")) EventLog.CreateEventSource("ECOM", "Application");
                        EventLog.WriteEntry("ECOM", sError, EventLogEntryType.Error);
                    }
                    catch { }

                    // Log the error and fatally crash on non-release versions.
                    LoggerManager.LogErrorAndAssert(Logger.Instance, sError, false);
                }
            }
        }

        private static void ApplyProbingPath(string configurationFileName)
        {
            // A missing or unnamed configuration file leaves Path unchanged.
            if (string.IsNullOrEmpty(configurationFileName) || !File.Exists(configurationFileName)) return;
            var document = new XmlDocument();
            document.Load(configurationFileName);
            var namespaces = new XmlNamespaceManager(document.NameTable);
            namespaces.AddNamespace("asm", "urn:schemas-microsoft-com:asm.v1");

            var privatePathAttribute = document.DocumentElement.SelectSingleNode("./runtime/asm:assemblyBinding/asm:probing/@privatePath", namespaces);
            if(privatePathAttribute == null || privatePathAttribute.Value.Length == 0) return;
            string pathValue = Environment.GetEnvironmentVariable("Path");
            // Only semicolon-separated entries of the privatePath attribute are used. Empty
            // entries are dropped.
            string[] privatePaths = privatePathAttribute.Value.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string path in privatePaths)
            {
                // Relative entries resolve against the current directory. Each entry is stored
                // with a leading ';' and a trailing '\'. For example, "bin\x" with current
                // directory C:\App becomes ";C:\App\bin\x\".
                string privatePath = ";" + Path.GetFullPath(path);
                if (!privatePath.EndsWith("\\", StringComparison.Ordinal))
                {
                    privatePath += "\\";
                }

                // The comparison ignores case, and the leading ';' and trailing '\' must match
                // too. So ";C:\APP\BIN\X\" already in Path prevents a second copy, while an entry
                // written without the trailing '\' does not.
                if (!pathValue.ToUpperInvariant().Contains(privatePath.ToUpperInvariant()))
                {
                    pathValue += privatePath;
                }
            }
            // Path is changed for this process only.
            Environment.SetEnvironmentVariable("Path", pathValue);
        }

        private static void ConfigureDynamicXmlSerializer()
        {
            // Each call maps an assembly name found in serialized data to the assembly used when
            // reading it. Some pairs map a name to itself, and several pairs are registered twice.
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.EC.AbstractUI", "RENRALIO.EC.AbstractUI");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.EC.Controls", "RENRALIO.EC.Controls");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.EC.ObjectSpaces", "RENRALIO.EC.Persistence");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.EC.Presentation", "RENRALIO.EC.Presentation");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.CCLObj", "RENRALIO.CCLObj");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.ECSystem", "RENRALIO.ECSystem");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.Geometry", "RENRALIO.Geometry");

            // Add assemblies that may have been built prior to namespace consolidation
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.EC.AbstractUI", "RENRALIO.EC.AbstractUI");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.ECControls", "RENRALIO.EC.Controls");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.EC.Persistence", "RENRALIO.EC.Persistence");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.EC.Presentation", "RENRALIO.EC.Presentation");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.CCLObj", "RENRALIO.CCLObj");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.ECSystem", "RENRALIO.ECSystem");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.Geometry", "RENRALIO.Geometry");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.Platform", "RENRALIO.Platform");

            // These are actually ecom extensions that need to be converted
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.UI", "RENRALIO.UI");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.Units", "RENRALIO.Units");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.Rules", "RENRALIO.Rules");
            DynamicXmlSerializer.AddAssemblyConversion("RENRALIO.Exceptions", "RENRALIO.Exceptions");

            // Support old namespace in new assemblies
            DynamicXmlSerializer.AddNamespaceConversion("RENRALIO.EC.ObjectSpaces", "RENRALIO.EC.Persistence");

            // The handler runs before every deserialization. It supplies a repository connection
            // to objects read from XML.
            DynamicXmlSerializer.BeforeDeserializationEvent += delegate(object o, BeforeDeserializationEventArgs e)
            {
                // The connection bound to the current context wins. The host-attached extension
                // connection is used only when no context connection exists.
                RepositoryConnection connection = RepositoryConnectionContext.Connection;
                if (connection == null)
                {
                    // Before active connection is resolved, fall back to the host attached connection
                    RepositoryConnectionOperationExtension extension = RepositoryConnectionOperationExtension.Current;
                    if (extension != null)
                    {
                        connection = extension.Connection;
                    }
                }

                if (connection != null)
                {
                    // Values the caller already placed in the extended parameters are never
                    // overwritten.
                    if (!NamedValueAccessor<RepositoryConnectionAccessor, RepositoryConnection>.IsContainedIn(e.ExtendedParameters))
                    {
                        NamedValueAccessor<RepositoryConnectionAccessor, RepositoryConnection>.SetIn(
                            e.ExtendedParameters, connection);
                    }

                    if (!NamedValueAccessor<SchemaContextAccessor, object>.IsContainedIn(e.ExtendedParameters))
                    {
                        // The same connection object serves as the schema context when none was
                        // given.
                        NamedValueAccessor<SchemaContextAccessor, object>.SetIn(e.ExtendedParameters, connection);
                    }
                }
            };

            // The surrogate is added once per Initialize call, which runs once per process unless
            // cleared for testing.
            DynamicXmlSerializer.ObjectSurrogateList.Add(new ECSystemObjectSurrogate());
        }

        /// <summary>
        /// Starts a wcf service using the provided service implementation
        /// </summary>
        /// <param name="serviceInstance">Service instance that implements a service contract</param>
        public static void StartWcfServiceHosting(object serviceInstance)
        {
            // The host is opened at once and kept in s_serviceHosts so that Shutdown can close it.
            InitializeServiceHost(new ServiceHost(serviceInstance));
        }

        /// <summary>
        /// Starts a wcf service using the provided service implementation type
        /// </summary>
        /// <param name="type">Type that implements a service contract</param>
        public static void StartWcfServiceHosting(Type type)
        {
            InitializeServiceHost(new ServiceHost(type));
        }

        private static List<ServiceHost> s_serviceHosts = new List<ServiceHost>();
        private static void InitializeServiceHost(ServiceHost host)
        {
            foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
            {
                // Surrogates must be set on the contracts before Open. The service description can
                // no longer be changed once the host is open.
                DynamicTypeSurrogate.SetSurrogateOnAllOperations(endpoint.Contract);
            }

            // The service behaviors the service class carries as attributes join the description,
            // whichever of them the runtime picked up by itself.
            foreach (IServiceBehavior behavior in host.Description.ServiceType.GetCustomAttributes(true).OfType<IServiceBehavior>())
            {
                if (!host.Description.Behaviors.Contains(behavior.GetType()))
                {
                    host.Description.Behaviors.Add(behavior);
                }
            }

            // The Closing handler is attached before Open, so it covers every close, including the
            // one from Shutdown.
            host.Closing += ServiceHostClosing;
            host.Open();

            // A host is recorded only when Open succeeds. A host that throws while opening is
            // never tracked or closed here.
            s_serviceHosts.Add(host);
        }

        static void ServiceHostClosing(object sender, EventArgs e)
        {
            ServiceHost host = (ServiceHost) sender;
            ClientCallbackStorage callbacks = host.Extensions.Find<ClientCallbackStorage>();
            // Hosts without ClientCallbackStorage close with no client notification.
            if(callbacks == null) return;

            // The shutdown flag is set before the callbacks run, so clients can tell that this is
            // a server shutdown.
            callbacks.ServerIsShuttingDown = true;
            callbacks.InvokeCallbacks();
        }

        /// <summary>
        /// This method should be called by all methods in the ECOM that require the 
        /// initialization to have completed.
        /// </summary>
        /// <exception cref="RENRALIO.Exceptions.ProgrammerException"></exception>
        private static void EnforceInitialized()
        {
            // This only checks the flag. Because the flag is set at the start of Initialize, the
            // check passes during loading too.
            if (!m_bInitialized)
                throw ThrowingPolicy.Apply(new ProgrammerException(
                    "The ECOM ExtensionDirectory must be initialized before invoking any methods."));
        }

        /// <summary>
        /// If not disabled in the config, use a 'double checked lock' to perform an implicit call this 
        /// method in all public api calls. This is to support legacy applications and make the change 
        /// minimally invasive. Since it's not clear whether 'call' should accept explicit initialization, 
        /// we assume it does accept explicit initialization and provide hooks to disable the calling of 
        /// this method. 
        /// </summary>
        /// <exception cref="ProgrammerException"></exception>
        internal static void TryImplicitInitialize()
        {
            // In systems that explicitly initialize, the mechanism should make it "true".
            // In all other circumstances, the config variable is going to be false by default
            // if it is not explicitly set at all.
            string s = ConfigurationManager.AppSettings[INITIALIZATION_CONFIG_VAR];
            // Only a value that parses as true skips implicit initialization. A missing, false or
            // unparseable value, such as "yes", leads to Initialize.
            if (s != null)
            {
                bool b;
                if (Boolean.TryParse(s, out b) && b)
                    return;
            }
            Initialize();
        }

        static ExtensionDirectory()
        {
            // The type initializer runs before the first access to any static member. Unless
            // EC_ExplicitInitializationRequired parses as true, that first access performs the
            // full extension load. All static field initializers, including m_bInitialized and the
            // lock objects, run before this body.
            TryImplicitInitialize();
        }
        
        const string EXTENSION_DISCOVERY_CATEGORY = "CCFK";
        const string EXTENSION_DISCOVERY_COMPATIBILITY = "08.11.00.00";

        /// <summary>
        /// Adding supporting paths
        /// </summary>
        /// <param name="pathList">Semi-colon seperated list of paths</param>
        static void AddSupportingPaths(string pathList)
        {
            // The path list splits on ';'. Each entry is resolved through ConfigurationRoot, and
            // entries that do not resolve are skipped.
            if (null == pathList) return;

            string[] paths = pathList.Split(new char[] {';'});
            string supportingPath;
            foreach (string path in paths)
            {
                supportingPath = ConfigurationRoot.ResolvePath(path);
                if (supportingPath != null)
                {
                    // Paths are stored as the file system names them, so they also resolve on a
                    // case-sensitive file system.
                    DirectoryInfo directory = new DirectoryInfo(supportingPath);
                    if (directory.Exists && !m_supportingPaths.Contains(directory.FullName))
                    {
                        m_supportingPaths.Add(directory.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// The handler is called by the runtime whenever normal binding fails. It first answers
        /// from assemblies this directory has already loaded, matched by simple name only.
        /// </summary>
        private static Assembly SupportingPathResolveHandler(object sender, ResolveEventArgs args)
        {
            AssemblyName assemblyName = new AssemblyName(args.Name);
            Assembly loadedAsssembly = GetAssembly(assemblyName.Name);
            if (loadedAsssembly != null) return loadedAsssembly;

            // Ignore any assemblies that were processed and failed.
            if (m_suppressResolveList.Contains(assemblyName.Name)) return null;
            
            // Trolling for dependent assemblies from the list of assemblies referenced
            //        parent to child paths. This should only happen the first time an assembly
            //        is loaded.

            string assemblyPath;
            // Supporting folders are searched in the order they were added, and the first match
            // wins.
            foreach (string supportingPath in m_supportingPaths)
            {
                if (TryGetAssemblyPath(assemblyName, supportingPath, out assemblyPath))
                {
                    // LoadFrom keeps the file's location as its load context, so later
                    // dependencies of that assembly resolve next to it.
                    return Assembly.LoadFrom(assemblyPath);
                }
            }

            return null;
        }

        static bool TryGetAssemblyPath(AssemblyName assemblyName, string directory, out string assemblyPath)
        {
            // Only "<simple name>.dll" directly inside the folder is considered. Executables and
            // subfolders are never searched.
            assemblyPath = Path.Combine(directory, assemblyName.Name + ".dll");
            // if no file found, return false.
            if (!File.Exists(assemblyPath)) return false;

            // Check to see if the version and public key token match
            AssemblyName pathName = AssemblyName.GetAssemblyName(assemblyPath);
            // A file with the right name but a different identity is rejected, according to the
            // runtime's rule for matching a reference to a definition.
            return AssemblyName.ReferenceMatchesDefinition(pathName, assemblyName);
        }

        /// <summary>
        /// Returns a loaded assembly if exists by definition name
        /// </summary>
        /// <param name="path">Name of the file</param>
        /// <returns>Loaded assembly by path or null if not</returns>
        private static Assembly GetLoadedAssembly(string path)
        {
            if (null == path) return null;
                        
            // m_loadMap compares its keys ignoring case.
            if (m_loadMap.ContainsKey(path)) return m_loadMap[path];

            // Check to see if the ASM has already been loaded, but loaded from another path            
            AssemblyName name = AssemblyName.GetAssemblyName(path);
            if (name != null)
            {
                foreach(Assembly loadedAssembly in m_loadMap.Values)
                {
                    if (loadedAssembly.FullName == name.FullName)
                    {
                        // An assembly already loaded from another location is reused. The new path
                        // is recorded as an alias, so the next lookup by this path hits the
                        // dictionary directly.
                        m_loadMap[path] = loadedAssembly;
                        m_loadNameMap[name.Name] = loadedAssembly;
                        return loadedAssembly;
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Performs a check to see if the parameters are valid
        /// </summary>
        /// <param name="forWhat">String description of the task for which the method is being called</param>
        /// <param name="interfaceType">Interface that the client is requesting</param>
        /// <param name="implementingType">Type that implements the interface that the client is requesting</param>
        /// <returns>True if the parameterse are valid</returns>
        private static bool ParametersAreValid(string forWhat, Type interfaceType, Type implementingType)
        {
            // Only interfaces and abstract classes can be keys of the map. Anything else is logged
            // and asserted, and the call does nothing.
            if (!interfaceType.IsInterface && !interfaceType.IsAbstract)
            {
                string error = "An attempt has been made to " + forWhat + " a type (" + interfaceType.AssemblyQualifiedName +
                    ") that is neither an interface nor an abstract class to the extension directory. " +
                                "implementingType=" + implementingType.AssemblyQualifiedName;
                LoggerManager.LogErrorAndAssert(Logger.Instance, error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Registers a type as the plug-in for an interface.
        /// </summary>
        /// <param name="interfaceType">Interface that the client is registering an implementation for.</param>
        /// <param name="implementingType">Type that implements the interface that the client is registering an implementation for.</param>
        /// <exception cref="ArgumentException">Occurs if the <i>interfaceType</i> is not an interface.</exception>
        /// <exception cref="ArgumentNullException">Occurs if either parameter is null.</exception>
        public static void AddInterfaceImplementation(Type interfaceType, Type implementingType)
        {
            // Registration before Initialize throws a ProgrammerException. It never initializes
            // implicitly.
            EnforceInitialized(); // In the event that a client tries to register before initialization.
            if (!ParametersAreValid("register", interfaceType, implementingType)) return;
            
            List<Type> implementors;
            if (m_interfaceMap.ContainsKey(interfaceType))
            {
                implementors = m_interfaceMap[interfaceType];
            }
            else
            {
                implementors = new List<Type>(); 
                m_interfaceMap[interfaceType] = implementors;
            }

            // Registering the same pair twice has no effect. The list keeps the first registration
            // order.
            if (!implementors.Contains(implementingType))
            {
                implementors.Add(implementingType);
                if (Logger.Instance.isSeverityEnabled(SEVERITY.TRACE))
                {
                    Logger.Instance.trace(string.Format(CultureInfo.InvariantCulture, "New '{0}' implementation of '{1}' interface was added to extensions", implementingType.FullName, interfaceType.FullName));
                }

            }
        }

        /// <summary>
        /// Unregisters a type as the plug-in for an interface.
        /// </summary>
        /// <param name="interfaceType">Interface that the client is unregistering an implementation for.</param>
        /// <param name="implementingType">Type that implements the interface that the client is unregistering an implementation for.</param>
        /// <exception cref="ArgumentException">Occurs if the <i>interfaceType</i> is not an interface.</exception>
        /// <exception cref="ArgumentNullException">Occurs if either parameter is null.</exception>
        public static void RemoveInterfaceImplementation(Type interfaceType, Type implementingType)
        {
            EnforceInitialized(); // In the event that a client tries to register before initialization.
            if (!ParametersAreValid("unregister", interfaceType, implementingType)) return;
            if (!m_interfaceMap.ContainsKey(interfaceType))
            {
                Logger.Instance.warning("Attempted to unregister a type (" + implementingType.AssemblyQualifiedName +
                    ") for an interface (" + interfaceType.AssemblyQualifiedName + ") that is not registered.");
                return;
            }
            List<Type> implementingTypes = m_interfaceMap[interfaceType];
            if (!implementingTypes.Contains(implementingType))
            {
                Logger.Instance.warning("Attempted to unregister a type (" + implementingType.AssemblyQualifiedName +
                    ") that is not registered... from an interface (" + interfaceType.AssemblyQualifiedName + ").");
                return;
            }
            implementingTypes.Remove(implementingType);
            // Empty lists are removed, so GetImplementationsOf returns null rather than an empty
            // array once the last implementation is gone.
            if (implementingTypes.Count == 0) m_interfaceMap.Remove(interfaceType);

            if (Logger.Instance.isSeverityEnabled(SEVERITY.TRACE))
            {
                Logger.Instance.trace(string.Format(
                    CultureInfo.InvariantCulture, "'{0}' implementation of '{1}' interface was removed from extensions",
                                                implementingType.FullName, interfaceType.FullName));
            }
        }

        /// <summary>
        /// Checks to see if a type is registered for an interface.
        /// </summary>
        /// <param name="interfaceType">Interface that the client is checking.</param>
        /// <param name="implementingType">Type that implements the interface that the client is checking.</param>
        /// <returns><b>True</b> when the type is already registered with the interface, or <b>false</b> if not.</returns>
        /// <exception cref="ArgumentNullException">Occurs if either parameter is null.</exception>
        public static bool ContainsInterfaceImplementation(Type interfaceType, Type implementingType)
        {
            EnforceInitialized(); // In the event that a client tries to check registration before initialization.
            if (!ParametersAreValid("check registration of", interfaceType, implementingType)) return false;
            
            if (!m_interfaceMap.ContainsKey(interfaceType)) return false;
            if (!m_interfaceMap[interfaceType].Contains(implementingType)) return false;
            
            return true;
        }

        /// <summary>
        /// Register the type and its interface based on a node's suppress tags.
        /// </summary>
        /// <param name="interfaceType">Interface in the association.</param>
        /// <param name="implementingType">Type containing implementation of the interface.</param>
        /// <param name="node">Configuration node containing suppression tags.</param>
        private static void AddInterfaceImplementation(Type interfaceType, Type implementingType, XmlNode node)
        {
            // A null node, as used for the system assembly and for discovered assemblies,
            // registers every interface with no filtering.
            if (node != null)
            {
                // Check if this interface is being supressed by node
                if (node.SelectSingleNode(
                    string.Format(CultureInfo.InvariantCulture,
                        "./Interfaces[@mode=\"suppress\"]/Interface[@name=\"{0}\"]",
                        interfaceType.FullName)) != null)
                {
                    return; // Supressing node
                }
                
                // Check if this interface is being supressed by node
                if (node.SelectSingleNode( string.Format(CultureInfo.InvariantCulture,
                        "./Interfaces[@mode=\"restrict\"]/Interface[@name=\"{0}\"]",
                        interfaceType.FullName)) == null)
                {
                    if (node.SelectSingleNode("./Interfaces[@mode=\"restrict\"]") != null)
                    {
                        return; // Supressing node
                    }
                }
            }
            
            AddInterfaceImplementation(interfaceType, implementingType);
        }

        /// <summary>
        /// Map a list of types to extensions
        /// </summary>
        /// <param name="types">Types to map</param>
        private static void MapTypes(Type[] types, XmlNode node)
        {
            // A null array maps nothing. Null entries, which come from types that failed to load,
            // are skipped.
            if (null == types) return;

            for (int i = 0; i < types.Length; i++)
            {
                Type type = types[i];
                if (null == type) continue;

                MapInterfacesOfType(type, node);
                MapAbstractBaseClassesOfType(type, node);

                // Startup types are built while their assembly is mapped. The instance is stored
                // in the shared map before OnLoaded runs, so shared lookups made from OnLoaded
                // return this same instance.
                if (typeof(ILoadSharedInstanceOnStartup).IsAssignableFrom(type))
                {
                    // A null from construction leaves the type with no shared instance and no
                    // OnLoaded call.
                    object obj = ConstructInstanceOf(type);
                    if (obj != null)
                    {
                        m_sharedTypeMap[type] = obj;
                        ((ILoadSharedInstanceOnStartup) obj).OnLoaded();
                    }
                }
            }
        }

        /// <summary>
        /// Map a single type to the interfaces it implements
        /// </summary>
        /// <param name="implementingType">Type to map to interfaces</param>
        private static void MapInterfacesOfType(Type implementingType, XmlNode node)
        {
            Type[] interfaceTypes = implementingType.GetInterfaces();
            if (null != interfaceTypes)
            {
                foreach (Type interfaceType in interfaceTypes)
                {
                    // Check to see if the type is not part of the .net framework
                    if (interfaceType.Namespace.StartsWith(SYSTEM_NAMESPACE, StringComparison.Ordinal)) continue;
                    AddInterfaceImplementation(interfaceType, implementingType, node);
                }
            }
        }

        /// <summary>
        /// Map a single type to the type's abstract parents
        /// </summary>
        /// <param name="implementingType">Type to map to abstract parents</param>
        private static void RecurseAndMapAbstractBaseClassesOfType(Type implementingType, Type potentiallyAbstractType, XmlNode node)
        {
            if (potentiallyAbstractType == null) return;

            // The walk stops at the first base class whose namespace begins with "System".
            // Abstract classes above it are never mapped.
            if (potentiallyAbstractType.Namespace.StartsWith(SYSTEM_NAMESPACE, StringComparison.Ordinal))
                return;

            if (potentiallyAbstractType.IsAbstract)
            {
                AddInterfaceImplementation(potentiallyAbstractType, implementingType, node);                
            }
            
            // Every non-System ancestor is visited, so a type registers under each abstract class
            // in its chain, not only the nearest one.
            RecurseAndMapAbstractBaseClassesOfType(implementingType, potentiallyAbstractType.BaseType, node);
        }

        private static void MapAbstractBaseClassesOfType(Type implementingType, XmlNode node)
        {
            RecurseAndMapAbstractBaseClassesOfType(implementingType, implementingType.BaseType, node);
        }

        /// <summary>
        /// Loads system extensions from the provided assembly path
        /// </summary>
        /// <param name="path">Path to an assembly that contains system extensions</param>
        private static void LoadSystemAssembly(string path)
        {
            LoadExtensionAssembly(path, null, false);
        }
        
        /// <summary>
        /// Loads the provided assemblies extensions into the extension manager
        /// </summary>
        /// <param name="path">Path to an assembly to search for extensions</param>
        private static Assembly LoadExtensionAssembly(string path, XmlNode node)
        {
            // Configured extensions use the overload with bMustExist set to true.
            return LoadExtensionAssembly(path, node, true);
        }

        private static Type[] GetTypesFromAssembly(Assembly loadedAssem)
        {
            try
            {
                // GetTypes throws when any type fails to load. The types that did load are still
                // recovered below.
                return loadedAssem.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                StringBuilder logMessage =
                    new StringBuilder("The following types failed to load from ");
                logMessage.Append(loadedAssem.Location);
                logMessage.Append(" within the process ");
                logMessage.Append(Process.GetCurrentProcess().MainModule.ModuleName);
                logMessage.Append(":");
                foreach (Exception exn in e.LoaderExceptions)
                {
                    logMessage.Append("\n");
                    if (exn != null)
                    {
                        TypeLoadException typeLoadException = exn as TypeLoadException;
                        if (typeLoadException != null)
                            logMessage.Append(typeLoadException.TypeName + " - " + typeLoadException.Message);
                        else
                            logMessage.Append(exn.Message);
                    }
                }

                // This array holds null entries for the types that failed. Callers skip nulls.
                return e.Types;
            }
        }

        /// <summary>
        /// Loads the provided assemblies extensions into the extension manager
        /// </summary>
        /// <param name="path">Path to an assembly to search for extensions</param>
        /// <param name="bMustExist">If true, an exception will be thrown if the assembly doesn't exists</param>
        private static Assembly LoadExtensionAssembly(string path, XmlNode node, bool bMustExist)
        {
            Assembly loadedAssem = null;
            try
            {
                // Paths resolve through ConfigurationRoot. A path that cannot be resolved is
                // logged and yields null.
                path = ConfigurationRoot.ResolvePath(path);
                if (path == null)
                {
                    Logger.Instance.error("Failed to load specified assembly because the path does not exist." + 
                                            "\n  path: " + path);
                    return null;
                }

                if (Logger.Instance.isSeverityEnabled(SEVERITY.TRACE))
                {
                    Logger.Instance.trace("Loading extensions from assembly: " + path);
                }

                // Check for a fully qualified assembly name.
                if (File.Exists(path))
                {
                    loadedAssem = GetLoadedAssembly(path);
                    if (null == loadedAssem)
                    {
                        AssemblyName name = AssemblyName.GetAssemblyName(path);

                        // Suppress the auto-resolve event so any error messages associated with 
                        // loading this assembly won't cause a nested load failure.
                        m_suppressResolveList.Add(name.FullName);
                        
                        // The load goes by identity, not by file. The runtime may bind to a copy
                        // other than the one at this path.
                        loadedAssem = Assembly.Load(name);
                        m_loadNameMap[name.Name] = loadedAssem;
                    }
                }
                else
                {
                    // if the path could have been found readily to use as an absolute path.
                    // then perform a load by default style as an implication of being in the bin directory.
                    string sAssemble = Path.GetFileNameWithoutExtension(path);
                    try
                    {
                        loadedAssem = Assembly.Load(sAssemble);
                    }
                    catch (FileNotFoundException)
                    {
                        Logger.Instance.warning("Requested extension assembly " + path + " was not found.");
                        // The rethrown exception is caught by the outer handler, which logs it as
                        // an error and returns null. Without bMustExist the result is the same
                        // null, logged only as a warning.
                        if (bMustExist) throw;
                        return null;
                    }
                    m_loadNameMap[sAssemble] = loadedAssem;
                }

                // Prepend the loaded assembly's path to the current environment path and if it's already part 
                // of the environment path then don't touch it.
                string sAssemblyPath = Path.GetDirectoryName(FileUtilities.FilePathOfAssembly(loadedAssem)) + "\\";
                string sEnvPath = Environment.GetEnvironmentVariable("Path");
                string sAssemblyPathUpperInvariant = sAssemblyPath.ToUpperInvariant();
                if (!sEnvPath.ToUpperInvariant().Contains(sAssemblyPathUpperInvariant))
                {
                    sEnvPath += ";" + sAssemblyPath;
                    Environment.SetEnvironmentVariable("Path", sEnvPath);
                }

                // The assembly is recorded under both the requested path and its actual file path.
                // A later request by either path reuses it.
                m_loadMap[path] = loadedAssem;
                
                // Very important! Sometimes assemblies are loaded with a different name sometimes associated with a specific version.
                // This allows us to collapse everything back down to the proper location.
                String assemblyPath = FileUtilities.FilePathOfAssembly(loadedAssem);                
                m_loadMap[assemblyPath] = loadedAssem;

                // Filter loaded assembly for types that have extended attributes
                Type[] types = GetTypesFromAssembly(loadedAssem);
                // Only types that carry ECExtensionAttribute directly are mapped. Other public
                // types in the assembly are ignored.
                MapTypes(GetECExtensionTypes(types), node);
            }
            catch (Exception e)
            {
                Logger.Instance.error("Failed to initialize extension assembly." 
                                        + "\n  path: " + path + "\n" + e.ToString());
            }
            return loadedAssem;
        }

        /// <summary>
        /// Shut down the extension mechanism, notifying extensions and
        /// releasing references to external clients.
        /// </summary>
        public static void Shutdown()
        {
            EnforceInitialized();

            // close services
			foreach (ServiceHost serviceHost in s_serviceHosts)
			{
                // Only hosts that are still open are closed. Faulted or already closed hosts stay
                // in the list untouched.
                if(serviceHost.State == CommunicationState.Opened)
    				serviceHost.Close();
			}

			// post event to external listeners
			ExtensionDirectoryShuttingDownEvent eventShuttingDown = new ExtensionDirectoryShuttingDownEvent();
			// The shutdown event is raised after the services are closed. Listeners no longer
			// receive service calls.
			eventShuttingDown.Trigger(false);
        }

        private static Object ConstructInstanceOf(Type type)
        {
            // Constructor parameters come from the first TypeSetting in any Extension element
            // whose type attribute equals the full type name. A type without one gets null
            // parameters.
            XmlNode parameters = ConfigurationRoot.SelectNode(string.Format(
                CultureInfo.InvariantCulture,
                "./Extensions/Extension/TypeSetting[@type = \"{0}\"]/Parameters", type.FullName));

            return Utility.ConstructInstanceOf(type, parameters);
        }

        public static IEnumerable<T> GetPrivateImplementationsOf<T>()
        {
            // Each call builds new instances. Nothing is cached, unlike the shared lookups.
            ArrayList implementations = GetPrivateImplemenationsOfType(typeof(T));
            List<T> typedList = new List<T>(implementations.Count);
            foreach (T item in implementations)
            {
                typedList.Add(item);
            }
            return typedList;
        }
        
        /// <summary>
        /// Get a list of all registered extensions of a certain type.
        /// </summary>
        /// <param name="inType">Type of the object to return, this is typed as the 'parent'
        /// type in an objects inheritance tree and doesn't have to be the exact type</param>
        /// <returns>An array of objects typed with the same type as <i>inType</i>.</returns>
        /// <exception cref="ArgumentNullException">Occurs when parameter is null.</exception>
        public static Array GetPrivateImplementationsOf(Type inType)
        {
            // The array element type is inType itself, so callers can cast the result to inType[].
            return GetPrivateImplemenationsOfType(inType).ToArray(inType);
        }

        private static ArrayList GetPrivateImplemenationsOfType(Type inType)
        {
            EnforceInitialized();
            if (inType == null) throw new ArgumentNullException("inType");
            
            List<Type> types;
            // A concrete class that is not a map key is treated as its own single implementation.
            // An unknown interface yields an empty result.
            if (m_interfaceMap.ContainsKey(inType))
            {
                types = m_interfaceMap[inType];
            }
            else if (inType.IsClass)
            {
                types = new List<Type>(1);
                types.Add(inType);
            }
            else
            {
                types = new List<Type>(0);
            }

            ArrayList implementations = new ArrayList(types.Count);
            for (int i = 0; i < types.Count; i++)
            {
                // Only concrete classes are instantiated
                if (types[i].IsAbstract) continue;

                ECExtensionAttribute attribute = (ECExtensionAttribute)Attribute.GetCustomAttribute(
                    types[i], typeof(ECExtensionAttribute));

                // Types whose attribute sets ConstructInstance to false are listed in the map but
                // never instantiated here.
                if (attribute != null && !attribute.ConstructInstance) continue;

                object obj = ConstructInstanceOf(types[i]);
                if (obj != null)
                {
                    implementations.Add(obj);
                }
            }

            return implementations;
        }

        public static IEnumerable<T> GetSharedImplementationsOf<T>()
        {
            ArrayList implementations = GetSharedImplementationsOfType(typeof(T), true);
            List<T> typedList = new List<T>(implementations.Count);
            foreach (T item in implementations)
            {
                typedList.Add(item);
            }
            return typedList;
        }

        /// <summary>
        /// Returns an array of objects loaded from extensions.
        /// Objects loaded once will be loaded as a singleton.
        /// </summary>
        /// <param name="inType">Type of the object to return, this is typed as the 'parent'
        /// type in an objects inheritance tree and doesn't have to be the exact type</param>
        /// <exception cref="ArgumentNullException">Occurs when parameter is a null.Param</exception>
        /// <returns><b>Array</b> of elements of the type <i>inType</i> if the argument 
        /// is not null; otherwise, null is returned. A return value of elements of type
        /// <i>inType</i>.</returns>
        public static Array GetSharedImplementationsOf(Type inType)
        {
            if (inType == null) throw new ArgumentNullException("inType");
            return GetSharedImplementationsOfType(inType, true).ToArray(inType);
        }

        /// <summary>
        /// When initializeIfNotLoaded is false, only instances that already exist are returned and
        /// nothing new is constructed. LoadExtension relies on this to refresh existing objects
        /// only.
        /// </summary>
        private static ArrayList GetSharedImplementationsOfType(Type inType, bool initializeIfNotLoaded)
        {
            EnforceInitialized();
            
            List<Type> types;
            if (m_interfaceMap.ContainsKey(inType))
            {
                types = m_interfaceMap[inType];
            }
            else if (inType.IsClass)
            {
                types = new List<Type>(1);
                types.Add(inType);
            }
            else
            {
                types = new List<Type>(0);
            }

            ArrayList implementations = new ArrayList(types.Count);
            for (int i = 0; i < types.Count; i++)
            {
                // Will retrieve implementations
                if (types[i].IsAbstract) continue;

                try
                {
                    // The first instance stored for a type is returned on every later call,
                    // whichever interface the lookup used.
                    if (m_sharedTypeMap.ContainsKey(types[i]))
                    {
                        implementations.Add(m_sharedTypeMap[types[i]]);
                    }
                    else if (initializeIfNotLoaded)
                    {
                        if (types[i] == null)
                            continue;

                        ECExtensionAttribute attribute = (ECExtensionAttribute)Attribute.GetCustomAttribute(
                            types[i], typeof(ECExtensionAttribute));

                        if (attribute != null && !attribute.ConstructInstance) continue;

                        object obj = ConstructInstanceOf(types[i]);
                        if (obj != null)
                        {
                            m_sharedTypeMap[types[i]] = obj;
                            implementations.Add(obj);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.error("Failed to get shared implementations of '" + inType.AssemblyQualifiedName + "'\n" + ex.ToString());
                }
            }

            return implementations;
        }

        /// <summary>
        /// Returns an array of types that implement the provided interface.
        /// </summary>
        /// <param name="interfaceType">Type of the interface.</param>
        /// <exception cref="ArgumentException">Occurs when parameter is not an interface type.</exception>
        /// <exception cref="ArgumentNullException">Occurs when parameter is null.</exception>
        /// <returns><b>Type[]</b> when the type implements the interface; otherwise, null.</returns>
        public static Type[] GetImplementationsOf(Type interfaceType)
        {
            EnforceInitialized();
            if (interfaceType == null) throw new ArgumentNullException("interfaceType");

            // An unregistered type gives null, not an empty array. The returned array is a copy,
            // so changes to it do not affect the map.
            if (!m_interfaceMap.ContainsKey(interfaceType)) return null;
            return m_interfaceMap[interfaceType].ToArray();
        }

        /// <summary>
        /// Find extensions from a list of potential extensions by
        /// filtering against an extension attribute
        /// </summary>
        /// <param name="potentialExtensionTypes">List of potentials</param>
        /// <returns>List of actual extensions</returns>
        private static Type[] GetECExtensionTypes(Type[] potentialExtensionTypes)
        {
            ArrayList list = new ArrayList();

            foreach (Type type in potentialExtensionTypes)
            {
                if (null == type) continue;
                object[] atts = type.GetCustomAttributes(typeof(ECExtensionAttribute), false);
                if (atts.Length > 0)
                {
                    list.Add(type);
                }
            }

            // The result is always a typed Type[], which is empty when no type qualifies.
            return (Type[]) list.ToArray(typeof(Type));
        }

        public static Assembly GetAssembly(string assemblyName)
        {
            EnforceInitialized();
            Assembly assembly = null;
            // The lookup uses the simple name and ignores case. An assembly that was never loaded
            // through this class gives null.
            m_loadNameMap.TryGetValue(assemblyName, out assembly);
            return assembly;
        }

        public static IEnumerable GetAssemblies()
        {
            EnforceInitialized();
            // This is the live collection of the name map, and it changes as further extensions
            // load.
            return m_loadNameMap.Values;
        }

        /// <summary>
        /// Intended for testing when we need to look at all shared objects
        /// that have been created.
        /// </summary>
        /// <returns></returns>
        internal static IEnumerable<object> GetSharedImplementations()
        {
            EnforceInitialized();
            return m_sharedTypeMap.Values;
        }
        
        private static bool m_bInitialized = false;
    }
}
