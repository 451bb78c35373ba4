using System.Linq;
using System.Security.Principal;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using RENRALIO.EC.Persistence;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence.FileSystemResource;

namespace RENRALIO.EC.Persistence.ServiceModel
{
    /// <summary>
    /// This class adds <code>WorkingDirectory</code> to the extended call parameters, taking it from the
    /// <code>ExtendedData</code> property of <code>RepositoryConnection</code>. The connection is a call
    /// parameter object that is always passed to any of the methods of a persistence service contract.
    /// A marker in the connection's extended data is used to avoid passing WorkingDirectory all the time.
    /// </summary>
    internal class AddWorkingDirectoryToExtendedParametersParameterInspector : IParameterInspector
    {
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            // nothing to do
        }

        public object BeforeCall(string operationName, object[] inputs)
        {
            RepositoryConnection connection = null;
            // Only the first argument is examined; if it is not a connection the call is left
            // unchanged.
            connection = inputs[0] as RepositoryConnection;

            // this is always the first input argument
            if (connection == null)
            {
                return null;
            }

            // if it was already handled, skip
            if (connection.ExtendedData.ContainsKey("WORKING_DIR_TRANSMITTED"))
            {
                return null;
            }

            // this is always the last input argument
            IExtendedParameters extlist = inputs[inputs.Length - 1] as IExtendedParameters;

            if (extlist == null)
            {
                // A new parameter list is created when the last argument is null or of another
                // type; that argument is then overwritten.
                extlist = ExtendedParameters.Create();
            }

            if (WorkingDirectory.IsContainedIn(connection.ExtendedData) == true)
            {
                WorkingDirectory.SetIn((IAddAndSetNamedValues<object>) extlist, WorkingDirectory.GetFrom(connection.ExtendedData));
                // The marker is only added when a working directory was present, so a connection
                // without one is checked again on every call.
                connection.ExtendedDataValueSetter.Add("WORKING_DIR_TRANSMITTED", 1);
            }

            inputs[inputs.Length - 1] = extlist;

            return null;
        }
    }

    /// <summary>
    /// This class pulls the <code>WorkingDirectory</code> entry from the extended call parameters, sets
    /// it as a value of the <code>ExtendedData</code> property of
    /// <code>RepositoryConnection</code>.
    /// </summary>
    internal class PullWorkingDirectoryFromExtendedParametersParameterInspector : IParameterInspector
    {
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            // nothing to do
        }

        public object BeforeCall(string operationName, object[] inputs)
        {
            RepositoryConnection connection = null;
            connection = inputs[0] as RepositoryConnection;

            // this is always the last input argument
            IExtendedParameters extlist = inputs[inputs.Length - 1] as IExtendedParameters;

            if (extlist == null)
            {
                return null;
            }

            // The working directory is read from the parameters but not removed from them, so the
            // operation still sees it there.
            if (WorkingDirectory.IsContainedIn((IReadAndRemoveNamedValues<object>) extlist) == true)
            {
                WorkingDirectory wd = WorkingDirectory.GetFrom((IReadAndRemoveNamedValues<object>) extlist);
                // Assumes the first argument is a connection that implements IExtendable; a null
                // or other argument fails here.
                WorkingDirectory.SetIn(connection, wd);
            }

            inputs[0] = connection;

            return null;
        }

        
    }
}
