/*
 * Gives each repository connection a single root NavNode, created on the first request and cached
 * in the connection's extended data, and recognizes such root nodes by the type system and class
 * name in their key.
 */
using System;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Repository;


namespace RENRALIO.EC.Presentation.Navigation
{
    internal static class RepositoryRootNavNodeFactory
    {
        internal static NavNode Get(RepositoryConnection connection)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            NavNode node;
            // Later calls return the cached node, so its label and images reflect the connection
            // as it was at the first call.
            if (connection.ExtendedData.ContainsKey(PresentationConstants.EXTENDEDDATA_NAVNODE))
            {
                node = (NavNode)connection.ExtendedData[PresentationConstants.EXTENDEDDATA_NAVNODE];
            }
            else
            {
                
                // The id is a new Guid, so root nodes made for different connections do not share
                // a key; IsDefaultRootNode ignores the id.
                node = new NavNode(ECTypedKey.TYPESYSTEM_CLR, PresentationConstants.CLASS_REPOSITORYCONNECTION, Guid.NewGuid().ToString());

                node.CollapsedImageID = connection.RepositoryIdentifier.ImageMoniker;
                node.ExpandedImageID = connection.RepositoryIdentifier.ImageMoniker;
                node.HasChildren = true;
                node.Label = connection.DisplayLabel;
                node.Connection = connection;

                connection.ExtendedDataValueSetter[PresentationConstants.EXTENDEDDATA_NAVNODE] = node;
            }

            return node;
        }

        internal static bool IsDefaultRootNode(NavNode node)
        {
            // Any CLR node with the repository-connection class name matches, whichever connection
            // it belongs to.
            if (node != null && node.Key.TypeSystem == ECTypedKey.TYPESYSTEM_CLR &&
                node.Key.ClassName == PresentationConstants.CLASS_REPOSITORYCONNECTION)
            {
                return true;
            }
            return false;
        }

        internal static bool IsRepositoryRoot(NavNode node)
        {

            return IsDefaultRootNode(node);
        }
    }
}
