// Part of the stand-in repository plug-in: the command that locks the selected instances of a repository.
using System;
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;

namespace StandInRepository
{
    /// <summary>
    /// Runs the plug-in's commands on a connection to one of its repositories. The lock command
    /// locks, for the user of the connection, the instances of the display items selected in the
    /// selection control its parameters carry (under the name of
    /// <see cref="IAUISelectionControl"/>); the instances then carry their new lock descriptors.
    /// Any other command, a connection of another plug-in or parameters without a selection are
    /// left to other executors.
    /// </summary>
    [ECExtension]
    public class StandInCommandExecutor : IAUICommandExecutorExtension
    {
        /// <summary>
        /// The id of the command that locks the selected instances.
        /// </summary>
        public const string LockCommandId = "StandInRepository.Lock";

        /// <summary>
        /// Runs the lock command through the persistence service. A lock the repository refuses
        /// (an instance another user locked) is thrown.
        /// </summary>
        /// <returns>True when the command was run; false when it is left to other executors.</returns>
        public bool ExecuteCommand(RepositoryConnection connection, string commandID, IExtendedParameters parameters)
        {
            IAUISelectionControl selection;
            if (commandID != LockCommandId || !RepositoryStore.IsContainedIn(connection)
                || !NamedValueAccessor<IAUISelectionControl, IAUISelectionControl>.TryGetFrom(parameters, out selection))
            {
                return false;
            }

            List<ICCLInstance> instances = new List<ICCLInstance>();
            foreach (AUIDisplayItem displayItem in selection.SelectedDisplayItems)
            {
                if (displayItem.ICCLInstance != null)
                {
                    instances.Add(displayItem.ICCLInstance);
                }
            }

            Exception failure = null;
            BatchExecutionController<ICCLInstance> controller = new BatchExecutionController<ICCLInstance>(false);
            controller.ExecutionResultAvailable += delegate(object sender, ExecutionResultAvailableEventArgs<ICCLInstance> e)
            {
                if (!e.Result.IsSuccess && failure == null)
                {
                    failure = e.Result.Error.InnerException;
                }
            };
            using (PageableContainer<ICCLInstance> container = new PageableContainer<ICCLInstance>(connection, instances))
            {
                PersistenceServiceFactory.GetService().ExecuteOperations(connection, container, null,
                    OperationSequenceHelper.CreateSequence(PersistenceOperation.ObtainLock),
                    LoadModifiers.IncludeLockDescriptor, WriteModifiers.None, controller, null);
            }

            if (failure != null)
            {
                throw ThrowingPolicy.Apply(failure);
            }
            return true;
        }
    }
}
