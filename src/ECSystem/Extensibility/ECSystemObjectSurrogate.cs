/*
 * Swaps deserialized ECSession and RepositoryConnection objects for the live instances the process
 * already tracks, and passes other objects through unchanged. A session is matched by its ID in
 * SessionManager. A connection is looked up in its own session under its connection ID, and the
 * connection chosen is then made the current RepositoryConnectionOperationExtension.
 */
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;
using RENRALIO.Serialization;
using System;
using System.Globalization;
using System.ServiceModel;

namespace RENRALIO.ECSystem.Extensibility
{
    /// <summary>
    /// Deserializes ECSessions and Repositories correctly.
    /// </summary>
    class ECSystemObjectSurrogate : ObjectSurrogate
    {
        /// <summary>
        /// Get the proper value for the object given
        /// </summary>
        /// <param name="obj">The object to preprocess</param>
        /// <param name="targetType">The object that will hold the object after the preprocessor is finished running.</param>
        /// <returns>The preprocessed object</returns>
        public override object GetObject(object obj, Type targetType)
        {
            ECSession session = obj as ECSession;
            if (session != null)
            {
                obj = SessionManager.GetSession(session.ID);
                if (obj == null)
                {
                    // No live session has this ID, so one is created under the same ID; the result
                    // is never null here.
                    obj = SessionManager.CreateSession(false, session.ID);
                }
            }
            else
            {
                RepositoryConnection connection = obj as RepositoryConnection;
                if (connection != null)
                {
                    // A connection is looked up through its session, so without one there is
                    // nothing to recover it from.
                    if (connection.Session == null)
                    {
                        throw ThrowingPolicy.Apply(
                            new EnvironmentalException(
                                "A RepositoryConnection was deserialized outside the context of an ECSession.  This is an invalid state."));
                    }
                    // recover the repository connection from the session
                    if (connection.Session.Contains(connection.ConnectionID))
                    {
                        // The stored connection replaces the deserialized copy, so later calls
                        // share the session's live instance.
                        obj = connection.Session[connection.ConnectionID];
                    }
                    else if (OperationContext.Current != null && OperationContext.Current.Host != null)
                    {
                        // Check to see if the repository is open...
                        string[] assertNames = new string[] { RepositoryConnectionServicePolicy.PolicyAssertionNames.Openable };

                        // Only inside a service host: if the provider reports Openable as
                        // supported, a missing connection means the repository was closed, so the
                        // display label is reported in a ClosedRepositoryException.
                        if (RepositoryConnectionServiceFactory.GetService().GetProviderPolicy(connection.RepositoryIdentifier.ECPluginID, null, assertNames).Openable.Supported)
                        {
                            throw ThrowingPolicy.Apply(
                                new ClosedRepositoryException(
                                    string.Format(CultureInfo.CurrentCulture, 
                                        Resources.LocalizedStrings.GetString("ClosedRepository"), 
                                connection.DisplayLabel)));
                        }
                    }

                    // obj here is either the session's stored connection or, if none was found and
                    // nothing was thrown, the deserialized connection itself.
                    RepositoryConnectionOperationExtension.Current = new RepositoryConnectionOperationExtension(
                            (RepositoryConnection)obj);
                }
            }
            return obj;
        }
    }
}
