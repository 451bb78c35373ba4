/*
 * Adds an ExecuteCommand overload that runs a command by its id without a RepositoryConnection.
 */
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
    public interface IAUICommandConnectionlessExecutorExtension : IAUICommandExecutorExtension
    {
        bool ExecuteCommand(string commandId, IExtendedParameters parameters);
    }
} 
