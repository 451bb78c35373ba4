using System;
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Tests.Persistence;
using Xunit;

namespace RENRALIO.Tests.AbstractUI
{
    /// <summary>
    /// Commands run by id through the command executor: the host's executors (registered)
    /// first, then the shared ones, among them the stand-in plug-in's lock command, which locks
    /// the instances selected in the selection control its parameters carry.
    /// </summary>
    public class CommandExecutionTests
    {
        private const string LockCommand = "StandInRepository.Lock";

        private readonly AUICommandExecutor m_executor;

        public CommandExecutionTests()
        {
            ExtensionDirectory.Initialize();
            m_executor = AUICommandExecutor.GetInstance();
        }

        /// <summary>
        /// A host executor that declines the command is asked first; the plug-in's lock command
        /// then locks the selected pump in the repository. An id nobody knows is not run.
        /// </summary>
        [Fact]
        public void LockCommandLocksTheSelectedInstance()
        {
            using (TestRepository repository = new TestRepository())
            {
                HostExecutor host = new HostExecutor(null);
                Assert.True(m_executor.RegisterExtension(host));
                try
                {
                    IExtendedParameters parameters = Selecting(RepositoryQueries.Load(repository.Connection, "Equipment", "e-p101", LoadModifiers.None));

                    Assert.True(m_executor.ExecuteCommand(repository.Connection, LockCommand, parameters));
                    Assert.False(m_executor.ExecuteCommand(repository.Connection, "Unknown.Command", parameters));

                    Assert.Equal(new[] { LockCommand, "Unknown.Command" }, host.Calls);
                    LockDescriptor lockDescriptor = LockDescriptorAccessor.GetFrom(RepositoryQueries.Load(repository.Connection, "Equipment", "e-p101", LoadModifiers.IncludeLockDescriptor));
                    Assert.Equal(LockState.ExclusiveLock, lockDescriptor.CurrentState);
                    Assert.True(lockDescriptor.ActiveUserHoldsLock);
                }
                finally
                {
                    m_executor.UnregisterExtension(host);
                }
            }
        }

        /// <summary>
        /// A host executor that takes the command id keeps it from the plug-in: the pump stays
        /// unlocked. Without a connection only connectionless executors are asked, the host's
        /// first, and the plug-in's lock, which needs a connection, is not run; the connection
        /// overload refuses a missing connection.
        /// </summary>
        [Fact]
        public void HostExecutorsComeFirstAndConnectionlessCommandsReachOnlyConnectionlessExecutors()
        {
            using (TestRepository repository = new TestRepository())
            {
                HostExecutor takesLock = new HostExecutor(LockCommand);
                ConnectionlessHostExecutor connectionless = new ConnectionlessHostExecutor(LockCommand);
                m_executor.RegisterExtension(takesLock);
                m_executor.RegisterExtension(connectionless);
                try
                {
                    IExtendedParameters parameters = Selecting(RepositoryQueries.Load(repository.Connection, "Equipment", "e-p102", LoadModifiers.None));

                    Assert.True(m_executor.ExecuteCommand(repository.Connection, LockCommand, parameters));
                    Assert.Equal(new[] { LockCommand }, takesLock.Calls);
                    Assert.Empty(connectionless.Calls);

                    Assert.True(m_executor.ExecuteCommand(LockCommand, parameters));
                    Assert.Equal(new[] { LockCommand }, connectionless.ConnectionlessCalls);
                    Assert.Equal(new[] { LockCommand }, takesLock.Calls);

                    m_executor.UnregisterExtension(connectionless);
                    Assert.False(m_executor.ExecuteCommand(LockCommand, parameters));
                    Assert.Throws<ArgumentNullException>(() => m_executor.ExecuteCommand(null, LockCommand, parameters));

                    LockDescriptor lockDescriptor = LockDescriptorAccessor.GetFrom(RepositoryQueries.Load(repository.Connection, "Equipment", "e-p102", LoadModifiers.IncludeLockDescriptor));
                    Assert.Equal(LockState.NoLock, lockDescriptor.CurrentState);
                }
                finally
                {
                    m_executor.UnregisterExtension(takesLock);
                    m_executor.UnregisterExtension(connectionless);
                }
            }
        }

        /// <summary>
        /// The parameters of a command on the instance: a selection control holding its display item.
        /// </summary>
        private static IExtendedParameters Selecting(ICCLInstance instance)
        {
            IExtendedParameters parameters = ExtendedParameters.Create();
            NamedValueAccessor<IAUISelectionControl, IAUISelectionControl>.SetIn(parameters,
                new AUISelectionControlAdapter(new AUIDisplayItem[] { new NavNode(instance) }));
            return parameters;
        }

        /// <summary>
        /// A command executor of the host: it records the ids it is asked for and takes only the
        /// one it was made for (none when null).
        /// </summary>
        public class HostExecutor : IAUICommandExecutorExtension
        {
            private readonly string m_takes;

            public HostExecutor(string takes)
            {
                m_takes = takes;
            }

            public List<string> Calls = new List<string>();

            public bool ExecuteCommand(RepositoryConnection connection, string commandID, IExtendedParameters parameters)
            {
                Calls.Add(commandID);
                return commandID == m_takes;
            }
        }

        /// <summary>
        /// A host executor that also runs commands without a connection, recorded apart.
        /// </summary>
        public class ConnectionlessHostExecutor : HostExecutor, IAUICommandConnectionlessExecutorExtension
        {
            public ConnectionlessHostExecutor(string takes) : base(takes)
            {
            }

            public List<string> ConnectionlessCalls = new List<string>();

            public bool ExecuteCommand(string commandId, IExtendedParameters parameters)
            {
                ConnectionlessCalls.Add(commandId);
                return true;
            }
        }
    }
}
