/*
 * Before each call, every RepositoryConnection argument is swapped for a new connection with the
 * same session and connection ID, whose RepositoryIdentifier keeps only the plugin ID and location
 * and passes null for its other three parts; all other arguments are sent as they are.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Repository;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Serialization;
using System.ServiceModel.Configuration;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// Edits the find connection calls to remove the RepositoryCommunication object since we dont need that
    /// here and cant serialization anyways
    /// </summary>
    public class CreateProxyRepositoryConnectionParameterInspector : IParameterInspector
    {
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
        }

        public object BeforeCall(string operationName, object[] inputs)
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                RepositoryConnection rc = null;
                // Arguments of any other type, and null arguments, fail this cast and are skipped.
                if ((rc = inputs[i] as RepositoryConnection) != null)
                {
                    // Recreate just communication object
                    RepositoryIdentifier null_ri = new RepositoryIdentifier(rc.RepositoryIdentifier.ECPluginID, 
                        rc.RepositoryIdentifier.Location, null, null, null);
                    RepositoryConnection null_rc = new RepositoryConnection(rc.Session, null_ri, rc.ConnectionID);
                    // Writing into the inputs slot changes what gets sent, while the original
                    // connection object is left unmodified.
                    inputs[i] = null_rc;
                }
            }

            // No correlation state is needed because AfterCall does nothing.
            return null;
        }
    }
}
