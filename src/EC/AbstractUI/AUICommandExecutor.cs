using System;
using System.Collections;
using RENRALIO.Collections;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Singleton class to execute an <see cref="AUIField"/> controller action.
    /// </summary>
    public class AUICommandExecutor
    {
        /// <summary>
        /// Static singleton instance of the controller's application command commandExecutor.
        /// </summary>
        private static AUICommandExecutor m_instance = null;

        /// <summary>
        /// List of registered extensions implementing the extension point.
        /// </summary>
        private System.Collections.Generic.List<IAUICommandExecutorExtension> m_extensions;

        /// <summary>
        /// Initializes a new instance of the <see cref="AUICommandExecutor"/> class.
        /// Private constructor to hide the construction of the singleton.
        /// </summary>
        private AUICommandExecutor()
        {
            this.m_extensions = new System.Collections.Generic.List<IAUICommandExecutorExtension>();
        }

        /// <summary>
        /// Static instance accessor to the singleton instance.
        /// </summary>
        /// <returns>The singleton instance of the <see cref="AUICommandExecutor"/> class.</returns>
        public static AUICommandExecutor GetInstance()
        {
            // Lazy creation has no locking, so concurrent first calls could create two executors
            // with separate extension lists.
            if (AUICommandExecutor.m_instance == null)
            {
                AUICommandExecutor.m_instance = new AUICommandExecutor();
            }

            return AUICommandExecutor.m_instance;
        }

        /// <summary>
        /// Registers a command executor extension.
        /// </summary>
        /// <param name="extension">The extension commandExecutor to register.</param>
        /// <returns>A bool, TRUE if the extension was registered successfully
        /// FALSE if the extension was already registered.</returns>
        public bool RegisterExtension(IAUICommandExecutorExtension extension)
        {
            // Registration compares by Equals, so an extension is never registered twice and a
            // repeated call returns false.
            if (!this.m_extensions.Contains(extension))
            {
                this.m_extensions.Add(extension);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Unregister an extension to prevent it from getting callbacks.  
        ///This is required b4 program closes or removes it.
        /// </summary>
        /// <param name="extension">The extension to be unregistered.</param>
        /// <returns>A bool value, TRUE if extension was registered, otherwise FALSE.</returns>
        public bool UnregisterExtension(IAUICommandExecutorExtension extension)
        {
            if (m_extensions.Contains(extension))
            {
                this.m_extensions.Remove(extension);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Used to execute the commandExecutors registered for a particular
        /// <see cref="AUICommandItem"/> commandId.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="commandID">The specific AUICommandItem identifier.</param>
        /// <param name="parameters">The contextual extended parameters to be passed.</param>
        /// <returns>True if the command was executed successfully, otherwise false.</returns>
        public bool ExecuteCommand(RepositoryConnection connection, string commandID,  IExtendedParameters parameters)
        {
            // Both arguments are checked before any extension is asked, so no extension ever
            // receives a null connection or command id.
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            if (commandID == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("commandID"));
            }

            ArrayList commandExecutors = new ArrayList();

            // Dynamically registered extensions are consulted first, before the shared
            // implementations.
            commandExecutors.AddRange(this.m_extensions);
            
            // Add static extensions
            IAUICommandExecutorExtension[] staticExtensions = (IAUICommandExecutorExtension[])ExtensionDirectory.GetSharedImplementationsOf(typeof(IAUICommandExecutorExtension));
            // Shared implementations already registered dynamically are skipped, so no executor
            // runs the same command twice.
            if (staticExtensions != null && staticExtensions.Length > 0)
            {
                foreach (IAUICommandExecutorExtension staticExtension in staticExtensions)
                {
                    if (!commandExecutors.Contains(staticExtension))
                    {
                        commandExecutors.Add(staticExtension);
                    }
                }
            }

            // Iterate until the first commandExecutor returns true, or the last commandExecutor returns false
            foreach (IAUICommandExecutorExtension commandExecutor in commandExecutors)
            {
                // The first executor that reports true ends dispatch; later executors never see
                // the command, so registration order decides who handles shared command ids.
                if (commandExecutor.ExecuteCommand(connection, commandID, parameters))
                {
                    return true;
                }
            }

            // False means no executor accepted the command, including the case where none are
            // registered.
            return false;
        }

        /// <summary>
        /// Executes a connectionless commandId, e.g. to act
        /// as a connectionless command execution on the <see cref="AUICommandItem"/> commandId.
        /// </summary>
        /// <param name="commandId">The specific AUICommandItem identifier.</param>
        /// <param name="parameters">The contextual extended parameters to be passed.</param>
        /// <returns>True if the command was executed successfully, otherwise false</returns>
        public bool ExecuteCommand(string commandId, IExtendedParameters parameters)
        {
            if (commandId == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("commandId"));
            }

            ArrayList commandExecutors = new ArrayList();
            foreach (IAUICommandExecutorExtension commandExecutor in this.m_extensions)
            {
                // Only extensions that also implement the connectionless interface can be used
                // without a connection, so others are filtered out here.
                if (commandExecutor is IAUICommandConnectionlessExecutorExtension)
                {
                    commandExecutors.Add(commandExecutor);
                }
            }

            // Add static extensions
            IAUICommandExecutorExtension[] staticExtensions = (IAUICommandExecutorExtension[])ExtensionDirectory.GetSharedImplementationsOf(typeof(IAUICommandExecutorExtension));
            if (staticExtensions != null && staticExtensions.Length > 0)
            {
                foreach (IAUICommandExecutorExtension staticExtension in staticExtensions)
                {
                    // Shared implementations must likewise support the connectionless interface
                    // and are added only if not already present.
                    if (staticExtension is IAUICommandConnectionlessExecutorExtension && !commandExecutors.Contains(staticExtension))
                    {
                        commandExecutors.Add(staticExtension);
                    }
                }
            }

            // Iterate until the first commandExecutor wants to processes the command.
            foreach (IAUICommandConnectionlessExecutorExtension commandExecutor in commandExecutors)
            {
                // The first executor that reports true ends dispatch, as in the connection-based
                // overload.
                if (commandExecutor.ExecuteCommand(commandId, parameters))
                {
                    return true;
                }
            }

            return false;
        }       
    }
}
