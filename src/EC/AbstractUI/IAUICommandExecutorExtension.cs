/*
 * Declares command execution by command id against a repository connection, reporting a bool.
 */
using RENRALIO;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.AbstractUI
{
    public interface IAUICommandExecutorExtension
    {
        bool ExecuteCommand(RepositoryConnection connection, string commandID, IExtendedParameters parameters);
    }
} 
