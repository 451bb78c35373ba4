using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

using System.Configuration;

using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem.Configuration
{
    /// <summary>
    /// Provides access to the ConfigurationRoot information for the current domain.
    /// </summary>
    public class ConfigurationRoot
    {
        /// <summary>
        /// Root of the ECConfiguration section; stays null if the static constructor fails before
        /// assigning it, in which case the Select and app setting methods return null.
        /// </summary>
        private static XmlNode m_root;
        /// <summary>
        /// The appSettings node of the external ecconfig file; only read when useECConfigFile is
        /// true, which is set only after this node was found.
        /// </summary>
        private static XmlNode m_appSettings;
        /// <summary>
        /// Holds the loaded file path, the app domain config path, or a message text when an empty
        /// root was built.
        /// </summary>
        private static string m_configFile;
        private const string CONFIG_FILE_PARAMETER_NAME = "ecconfig";
        private const string DEFAULT_ECCONFIG_FILE = "ecom.config";
        private static bool useECConfigFile = false;
        private static Dictionary<string, string> m_runtimeSettings = new Dictionary<string, string>();

        private ConfigurationRoot()
        {
        }

        /// <summary>
        /// Lookup order: ecconfig file, then the ECConfiguration section of the app domain config,
        /// then an empty root with an empty Extensions element so callers still get a non-null
        /// node.
        /// </summary>
        static ConfigurationRoot()
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Initializing ECOM Configuration");
                // A file without an appSettings node returns false here, so its ECConfiguration
                // root is replaced by the app domain section or the empty root.
                if (!LoadECConfigFile())
                {
                    m_root = ConfigurationManager.GetSection("ECConfiguration") as XmlNode;
                    
                    if (m_root != null)
                    {
                        System.Diagnostics.Trace.WriteLine("Found EC Configuration root in app domain config file");                   
                    }
                    else
                    {
                       System.Diagnostics.Trace.WriteLine("Failed to find EC Configuration root");
                        // If config root wasn't found, create an empty root:
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml("<?xml version=\"1.0\"?><ECConfiguration><Extensions></Extensions></ECConfiguration>");
                        m_root = doc.DocumentElement;
                        m_configFile = "Failed to find EC Configuration root. Using empty configuration.";
                    }
                }
            }
            catch (Exception ex)
            {
                
                // Exceptions are not rethrown, since a failing static constructor would make every
                // later use of the type throw a TypeInitializationException.
                string message = "Failed to initialize ECOM configuration\n" + ex.Message + "\n" + ex.StackTrace;

                // Attempt to write to event log.

                try
                {
                    // Creating an event source needs administrative rights; any failure here is
                    // swallowed so the trace line below still runs.
                    if (!System.Diagnostics.EventLog.SourceExists("ECOM"))
                    {
                        System.Diagnostics.EventLog.CreateEventSource("ECOM", "Application");                        
                    }
                    System.Diagnostics.EventLog.WriteEntry("ECOM", message, System.Diagnostics.EventLogEntryType.Error);
                }
                catch
                {
                }
                System.Diagnostics.Trace.WriteLine(message);
            }
        }

        /// <summary>
        /// Gets the root node of the ECConfiguration section of the current domain's config file.
        /// </summary>
        public static XmlNode Node
        {
            get { return m_root; }
        }

        /// <summary>
        /// Selects a single XmlNode from the config file.
        /// </summary>
        /// <param name="path">Xpath of the node to select. The path is relative to the ECConfiguration root.</param>
        /// <returns>Node at the given path.</returns>
        public static XmlNode SelectNode(string path)
        {
            if (path == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("path"));
            }

            if (m_root == null)
            {
                return null;
            }

            return m_root.SelectSingleNode(path);
        }

        /// <summary>
        /// Selects multiple nodes from the config file.
        /// </summary>
        /// <param name="path">Xpath of the nodes to select. The path is relative to the ECConfiguration root.</param>
        /// <returns>XmlNodeList of nodes found at the given path.</returns>
        public static XmlNodeList SelectNodes(string path)
        {
            if (path == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("path"));
            }

            if (m_root == null)
            {
                return null;
            }

            return m_root.SelectNodes(path);
        }

        /// <summary>
        /// Resolves environment variables and paths not containing a drive letter.
        /// </summary>
        /// <param name="path">Relative path or path containing environment variables.</param>
        /// <returns>Path safe to use in framework calls.</returns>
        public static string ResolvePath(string path)
        {
            if (path == null)
            {
                return null;
            }

            // Expansion runs first, so a variable may itself expand to a registry form or to a
            // drive-rooted path.
            if (path.IndexOf("%", StringComparison.Ordinal) >= 0)
            {
                path = Environment.ExpandEnvironmentVariables(path);
            }

            // Registry key format is [SOFTWARE\Key:value], relative to HKEY_LOCAL_MACHINE
            if (path.StartsWith("[", StringComparison.Ordinal))
            {
                int index = path.IndexOf("]", StringComparison.Ordinal);
                if (index > 0)
                {
                    string origPath = path;
                    path = "";

                    string[] registryInfo = origPath.Substring(1, index - 1).Split(':');

                    // Any key text with zero or more than one colon fails the two-part split and
                    // is logged as unresolved.
                    if (registryInfo != null && registryInfo.Length == 2)
                    {
                        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryInfo[0], false);

                        if (key != null)
                        {
                            string value = key.GetValue(registryInfo[1]) as string;

                            if (value != null)
                            {
                                path = value;
                            }
                        }
                    }                    

                    if (path.Length == 0)
                    {
                        Logger.Instance.error("Failed to resolve path because registry value could not be found" + "\n  Path: " + origPath + "\n  Registry Key: " + origPath.Substring(1, index - 1));
                    }


                    if (index < origPath.Length - 1)
                    {
                        path += origPath.Substring(index + 1);
                    }

                }
            }

            // No drive letter in path, and not rooted at '/' on a platform whose paths start there
            if (path.IndexOf(":", StringComparison.Ordinal) == -1 && !(Path.DirectorySeparatorChar == '/' && path.StartsWith("/", StringComparison.Ordinal)))
            {
                path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase +
                @"\" + path;
            }

            

            return path;
        }

        /// <summary>
        /// Gets the value of an app setting held in the appSettings portion of the ECOM config file
        /// given by the ecconfig command line parameter, app setting, default file or environment variable.
        ///
        /// If no setting is found there, uses a value set by SetAppSetting, then the app setting in
        /// the standard .NET config file.
        /// </summary>
        public static string GetAppSetting(string name)
        {
            if (name == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("name"));
            }

            if (m_root == null)
            {
                return null;
            }

            XmlNode node = null;
            string retVal = null; 

            // The ecconfig file's appSettings take precedence; the standard .NET appSettings serve
            // as the fallback when the key or its value attribute is absent.
            if (useECConfigFile)
            {                
                // The key is pasted into the XPath unescaped, so a name with an apostrophe makes
                // the expression invalid.
                node = m_appSettings.SelectSingleNode("//appSettings/add[@key='" + name + "']");
                if (node != null)
                {
                    XmlAttribute attr = node.Attributes.GetNamedItem("value") as XmlAttribute;

                    if (attr != null)
                    {
                        retVal = attr.Value;
                    }
                }
            }

            if (retVal == null) 
            {
                lock (m_runtimeSettings)
                {
                    m_runtimeSettings.TryGetValue(name, out retVal);
                }
            }

            // No setting found in the ecconfig file. 
            // Look in standard .NET location.
            if (retVal == null) 
            {
                retVal = ConfigurationManager.AppSettings[name];                
            }

            return retVal;
        }

        /// <summary>
        /// GetAppSettingArray
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<int> GetAppSettingArray(string name)
        {
            // Parses a comma list, for example "3,7,12" gives [3, 7, 12]; missing returns null,
            // empty returns an empty list, and a part that is not an integer throws a
            // FormatException.
            string retVal = GetAppSetting(name);
            if (retVal == null)
            {
                return null;
            }
            List<int> arr = new List<int>();
            if (!String.IsNullOrEmpty(retVal) )
            {
                string[] parts = retVal.Split( new Char[] {','} );
                int nCode;
                foreach (string fld in parts)
                {
                    nCode = Convert.ToInt32(fld, CultureInfo.InvariantCulture);
                    arr.Add(nCode);
                }
            }
            return arr;
        }

        /// <summary>
        /// SetAppSetting
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void SetAppSetting(string name, string value)
        {
            if (name == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("name"));
            }

            if (value == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("value"));
            }

            if (m_root == null)
            {
                return;
            }

            XmlNode node = null;
            bool valueFound = false;

            // Updates only the in-memory document; the ecconfig file on disk is not written here.
            if (useECConfigFile)
            {
                node = m_appSettings.SelectSingleNode("//appSettings/add[@key='" + name + "']");
                if (node != null)
                {
                    XmlAttribute attr = node.Attributes.GetNamedItem("value") as XmlAttribute;

                    if (attr != null)
                    {
                        attr.Value = value;
                        valueFound = true;
                    }
                }
            }


            // A key that is missing from the ecconfig file is kept in an in-memory settings table
            // instead of being added to the file.
            if (!valueFound)
            {
                lock (m_runtimeSettings)
                {
                    m_runtimeSettings[name] = value;
                }
            }

        }

        /// <summary>
        /// Searches in order: the -ecconfig command line argument, the "ecconfig" app setting,
        /// ecom.config under the application base, and the ecconfig environment variable; the first
        /// existing file wins.
        /// </summary>
        private static bool LoadECConfigFile()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            StringDictionary cmdLineDictionary = null;
            
            string configArg = null;
            string configFile = null;

            if (args != null)
            {
                cmdLineDictionary = GetArguments(args);
            }

            System.Diagnostics.Trace.WriteLine("Looking for ECOM config file as command line parameter -ecconfig:name_of_config_file");

            // GetCommandLineArgs never returns null, so the dictionary is always assigned before
            // this point.
            if (cmdLineDictionary.ContainsKey(CONFIG_FILE_PARAMETER_NAME))
            {
                configArg = cmdLineDictionary[CONFIG_FILE_PARAMETER_NAME];
                configFile = ResolvePath(configArg);


                if (!File.Exists(configFile))
                {
                    System.Diagnostics.Trace.WriteLine("ECOM config file specified on command line does not exist\n" + configFile);
                    configFile = null;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Found ECOM config file\n" + configFile);
                }
            }

            if (configFile == null)
            {
                System.Diagnostics.Trace.WriteLine("Looking for ECOM config file as app setting \"ecconfig\" in .NET config file");

                lock (ConfigurationManager.AppSettings)
                {
                    configArg = ConfigurationManager.AppSettings[CONFIG_FILE_PARAMETER_NAME];
                }

                if (configArg != null)
                {
                    configFile = ResolvePath(configArg);

                    if (!File.Exists(configFile))
                    {
                        System.Diagnostics.Trace.WriteLine("ECOM config file specified as app setting does not exist\n" + configFile);
                        configFile = null;
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Found ECOM config file\n" + configFile);
                    }
                }
            }

            if (configFile == null) // no command line or app setting specifying config file.
            {
                configArg = DEFAULT_ECCONFIG_FILE;

                System.Diagnostics.Trace.WriteLine("Looking for default ecom config file \"" + configArg + "\"");

                configFile = ResolvePath(configArg);
                if (!File.Exists(configFile))
                {
                    System.Diagnostics.Trace.WriteLine("ECOM config file does not exist:\n" + configFile);
                    configFile = null;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Found ECOM config file\n" + configFile);
                }
            }

            // No luck looking for config file argument. 
            // Look for environment variable

            if (configFile == null)
            {
                // Unlike the other sources, this value is not passed through ResolvePath, so it
                // must already be a usable path.
                configFile = Environment.GetEnvironmentVariable(CONFIG_FILE_PARAMETER_NAME);

                if (configFile != null)
                {
                    if (!File.Exists(configFile))
                    {
                        System.Diagnostics.Trace.WriteLine("ECOM config file specified as environment variable does not exist:\n" + configFile);
                        configFile = null;
                    }                
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Found ECOM config file\n" + configFile);
                    }
                }
            }

        

            if (configFile != null)
            {
                // A load failure leaves m_root null and m_appSettings unset, so the method returns
                // false and the caller falls back to the app domain section.
                m_root = null;
                XmlDocument doc = new XmlDocument();

                m_configFile = configFile;
                try
                {
                   
                    doc.Load(configFile);
                    // The XPath is absolute, so the file must have a configuration element with
                    // ECConfiguration and appSettings as its direct children.
                    m_root = doc.SelectSingleNode("//configuration/ECConfiguration");
                    m_appSettings = doc.SelectSingleNode("//configuration/appSettings");
                }
                catch (Exception ex)
                {
                    string msg = "Failed to load file " + configFile + " as a config file.\n Error: " 
                        + ex.Message;
                    System.Diagnostics.Trace.WriteLine(msg);
                    Logger.Instance.error(msg);
                }

                if (m_appSettings != null)
                {
                    if (m_root == null)
                    {
                        XmlDocument emptyDoc = new XmlDocument();
                        emptyDoc.LoadXml("<?xml version=\"1.0\"?><ECConfiguration><Extensions></Extensions></ECConfiguration>");
                        m_root = emptyDoc.DocumentElement;
                    }
                    useECConfigFile = true;
                    return true;
                }
                
            }
            else
            {
                m_configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                System.Diagnostics.Trace.WriteLine("No ECOM config file found - using app domain config\n" + m_configFile);
            }

            return false;
        }

        // Processes command line arguments to produce a reasonable facsimile of
        // the info we might be able to extract programatically from the Framework.
        // This assumes that the Framework knows which arguments it supports and
        // has already processed them.
        //
        // This function is based on a routine from MSDN.
        private static StringDictionary GetArguments(string[] args)
        {
            StringDictionary argDictionary = new StringDictionary();
            // Splits at the first leading dash(es) or slash, then at '=' or ':', limited to 3
            // parts; "/param3:\"a:b\"" gives ["", "param3", "\"a:b\""], and a Windows path value
            // such as -ecconfig:C:\x stays whole.
            Regex splitter = new Regex(@"^-{1,2}|^/|=|:",
                RegexOptions.IgnoreCase|RegexOptions.Compiled);

            // Removes one optional leading and one optional trailing quote, either single or
            // double.
            Regex remover = new Regex(@"^['""]?(.*?)['""]?$",
                RegexOptions.IgnoreCase|RegexOptions.Compiled);

            string parameter = null;
            string[] parts;

            // Valid parameters forms:
            // {-,/,--}param{ ,=,:}((",')value(",'))
            // Examples: 
            // -param1 value1 --param2 /param3:"Test-:-work" /param4=happy -param5 '--=nice=--'
            foreach(string txt in args)
            {
                // Look for new parameters (-,/ or --) and a
                // possible enclosed value (=,:)
                // A pending parameter takes a following argument that does not start with a dash
                // or slash as its whole value, so a drive-letter path is not split.
                if (parameter != null && !txt.StartsWith("-", StringComparison.Ordinal) && !txt.StartsWith("/", StringComparison.Ordinal))
                {
                    parts = new string[] { txt };
                }
                else
                {
                    parts = splitter.Split(txt,3);
                }

                // The first occurrence of a parameter wins; later duplicates are ignored.
                switch(parts.Length)
                {
                    // Found a value (for the last parameter 
                    // found (space separator))
                    case 1:
                        // A value is consumed by the pending parameter only; a bare word with no
                        // pending parameter, such as the executable path, is dropped.
                        if(parameter != null)
                        {
                            if(!argDictionary.ContainsKey(parameter))
                            {
                                parts[0] = remover.Replace(parts[0], "$1");
                                argDictionary.Add(parameter,parts[0]);
                            }
                            parameter=null;
                        }
                        // else Error: no parameter waiting for a value (skip)
                        break;

                    // Found just a parameter
                    case 2:
                        // The last parameter is still waiting. 
                        // With no value, set it to true.
                        if(parameter!=null)
                        {
                            // A flag followed by another flag gets the value "true".
                            if(!argDictionary.ContainsKey(parameter)) 
                                argDictionary.Add(parameter, "true");
                        }
                        parameter=parts[1];
                        break;

                        // Parameter with enclosed value
                    case 3:
                        // The last parameter is still waiting. 
                        // With no value, set it to true.
                        if(parameter!=null)
                        {
                            if(!argDictionary.ContainsKey(parameter)) 
                                argDictionary.Add(parameter, "true");
                        }
                        parameter = parts[1];
                        if(!argDictionary.ContainsKey(parameter))
                        {
                            // Remove possible enclosing characters (",')
                            parts[2] = remover.Replace(parts[2], "$1");
                            argDictionary.Add(parameter, parts[2]);
                        }
                        parameter=null;
                        break;
                }
            }
            // In case a parameter is still waiting
            if(parameter!=null)
            {
                if(!argDictionary.ContainsKey(parameter)) 
                    argDictionary.Add(parameter, "true");
            }

            return argDictionary;
        }
    }
}
