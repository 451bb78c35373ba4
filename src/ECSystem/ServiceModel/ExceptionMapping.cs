using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Repository;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Serialization;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// Caches RepositoryConnections (and their wrapped ICCFWorks).  Use this behavior on calls back to a client
    /// when those objects will be passed to the client.  This will ensure that those objects will already be
    /// present on the client.
    /// </summary>
    internal class CacheReturnedRepositoryConnectionInspector : IParameterInspector
    {
        /// <summary>
        /// correlationState is what BeforeCall returned: the first ECSession among the inputs.
        /// Without one, nothing is cached.
        /// </summary>
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            ECSession session = correlationState as ECSession;
            if (session == null)
                return;

            RepositoryConnection rep = returnValue as RepositoryConnection;
            if (rep != null)
            {
                // Entries are keyed by ConnectionID, so a repeated id overwrites the earlier
                // entry.
                session[rep.ConnectionID] = rep;
                return;
            }

            // A single connection is checked first. Otherwise each connection in a returned
            // collection is stored.
            IEnumerable<RepositoryConnection> repCollect = returnValue as IEnumerable<RepositoryConnection>;
            if (repCollect != null)
            {
                foreach (RepositoryConnection item in repCollect)
                {
                    session[item.ConnectionID] = item;
                }
            }
        }

        /// <summary>
        /// Only the first ECSession argument is used, and any later ones are ignored.
        /// </summary>
        public object BeforeCall(string operationName, object[] inputs)
        {
            foreach (object value in inputs)
            {
                if (value is ECSession)
                    return value;
            }

            return null;
        }
    }

    /// <summary>
    /// Removes cached RepositoryConnections from session.  Not really needed at this point.  Keep conservative here
    /// allowing connection lists returned in CacheReturnedRepositoryConnectionInspector to exceed the number of ids in the agreed
    /// connection list
    /// </summary>
    internal class RemoveCachedRepositoryConnectionInspector : IParameterInspector
    {
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            RepositoryConnection rep = correlationState as RepositoryConnection;
            if (rep == null)
                return;

            // The connection is removed from its own session, not from any session passed
            // alongside it.
            rep.Session.Remove(rep.ConnectionID);
        }

        /// <summary>
        /// Only the first RepositoryConnection argument is used.
        /// </summary>
        public object BeforeCall(string operationName, object[] inputs)
        {
            foreach (object value in inputs)
            {
                if (value is RepositoryConnection)
                    return value;
            }

            return null;
        }
    }

    /// <summary>
    /// Unwraps the ICCLan from the CreateProxyClass call
    /// </summary>
    internal class CreateProxyClassParameterInspector : IParameterInspector
    {
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
        }

        /// <summary>
        /// Every ICCLan argument, and every ICCLan in a collection argument, is replaced by a fresh
        /// CCLan. Only Name and IsStruct carry over, and the new class sits on a new empty CCFWork
        /// with the same name, versions and prefix. The caller's classes and schemas are not
        /// modified.
        /// </summary>
        public object BeforeCall(string operationName, object[] inputs)
        {
            ICCLan cclass = null;
            ICollection<ICCLan> classes = null;
            for (int i = 0; i < inputs.Length; i++)
            {
                cclass = inputs[i] as ICCLan;
                if (cclass != null)
                {
                    // Unwrap the class and replace with its underlying support
                    // don't switch the classes off from the schema.  Create a new schema and switch 
                    // the class to that schema.  The CCLan supporting structure doesnt have any 
                    // CallbackOnLanguageModified so we lose nothing by not sending down the callback
                    // when we switch the schemas
                    ICCLan newCls = new CCLan(cclass.Name, cclass.IsStruct);
                    ICCFWork newSch = new CCFWork(cclass.Schema.Name, cclass.Schema.VersionMajor, cclass.Schema.VersionMinor, cclass.Schema.NamespacePrefix);
                    newSch.AddClass(newCls);

                    inputs[i] = newCls;
                    continue;
                }

                classes = inputs[i] as ICollection<ICCLan>;
                if (classes != null)
                {
                    // A new list is built rather than editing the passed collection, so the
                    // caller's collection keeps its original classes.
                    ICollection<ICCLan> inClasses = new List<ICCLan>();
                    // Loop through the classes and switch each class to a new schema
                    foreach (ICCLan cls in classes)
                    {
                        ICCLan newCls = new CCLan(cls.Name, cls.IsStruct);
                        ICCFWork newSch = new CCFWork(cls.Schema.Name, cls.Schema.VersionMajor, cls.Schema.VersionMinor, cls.Schema.NamespacePrefix);
                        newSch.AddClass(newCls);

                        inClasses.Add(newCls);
                    }

                    inputs[i] = inClasses;
                }
            }

            // We dont make any changes to return value so return null
            return null;
        }
    }

    /// <summary>
    /// Replaces the ICCLan with the matching class located through the RepositoryConnection instead of sending the ICCLan to server
    /// </summary>
    internal class RecreateClassParameterInspector : IParameterInspector
    {
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
        }

        /// <summary>
        /// Argument order matters here. ICCLan arguments are replaced only when they come after a
        /// RepositoryConnection, and ones before it are sent unchanged. Only the first connection
        /// found is used.
        /// </summary>
        public object BeforeCall(string operationName, object[] inputs)
        {
            RepositoryConnection rep = null;
            ICCLan cclass = null;
            ICollection<ICCLan> classes = null;
            for (int i = 0; i < inputs.Length; i++)
            { 
                // Shouldnt get any call without the repository object being specified first
                // which is why the code below doesnt handle that case
                object value = inputs[i];

                if (rep == null)
                {
                    rep = value as RepositoryConnection;
                    if (rep != null)
                        continue;
                }

                if (rep != null)
                {
                    cclass = value as ICCLan;
                    if (cclass != null)
                    {
                        // The ICCLan will have an invalid Schema and will fail if it gets
                        // passed to the server.  So grab it from the repository that we just
                        // created
                        ICCFWork sch = CCLObj.CCLObj.LocateSchema(cclass.Schema.FullName, SchemaMatchType.MatchMajorMinorExactly, null, rep);
                        // When the schema is not found in the repository, the original ICCLan is
                        // left in place.
                        if (sch != null)
                            inputs[i] = sch.GetClass(cclass.Name);
                        continue;
                    }

                    classes = value as ICollection<ICCLan>;
                    if (classes != null)
                    {
                        ICollection<ICCLan> repClasses = new List<ICCLan>();
                        foreach (ICCLan item in classes)
                        {
                            ICCFWork sch = CCLObj.CCLObj.LocateSchema(item.Schema.FullName, SchemaMatchType.MatchMajorMinorExactly, null, rep);
                            // In the collection case, classes whose schema is not found are
                            // dropped. The list sent can therefore be shorter than the one passed.
                            if (sch != null)
                                repClasses.Add(sch.GetClass(item.Name));
                        }
                        inputs[i] = repClasses;
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Creates a local copy of the referenced schemas before making the CreateProxyClass
    /// call.  
    /// 
    /// Unfortunately, just copying the references wont work because what we're passing to
    /// CreateProxyClass is expected to be a root schema.  If we're just passing references
    /// to other schemas then the ChangeOwner call fails because no parent is found
    /// </summary>
    internal class CreateProxySchemaParameterInspector : IParameterInspector
    {
        /// <summary>
        /// Maps each returned class back to the caller's own schema by full name, so the caller
        /// receives classes from the schemas it sent rather than the server's copies.
        /// </summary>
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            ICollection<ICCFWork> sent = (ICollection<ICCFWork>)correlationState;

            ICollection<ICCLan> retVal = returnValue as ICollection<ICCLan>;
            if (retVal == null)
                return;

            ICollection<ICCLan> holder = new List<ICCLan>();
            foreach (ICCLan retItem in retVal)
            {
                foreach (ICCFWork inItem in sent)
                {
                    // A returned class whose schema matches none of the sent schemas is dropped
                    // from the result.
                    if (inItem.FullName == retItem.Schema.FullName)
                    {
                        holder.Add(inItem.GetClass(retItem.Name));
                        break;
                    }
                }
            }

            // AfterCall cannot replace returnValue, so the returned collection is emptied and
            // refilled in place.
            retVal.Clear();
            foreach (ICCLan item in holder)
            {
                retVal.Add(item);
            }
        }

        public object BeforeCall(string operationName, object[] inputs)
        {
            ICollection<ICCFWork> toSend = null;
            object correlationState = null;
            for (int i = 0; i < inputs.Length; i++)
            {
                // This should only ever be called once with the one version of the
                // CreateProxySchema method.  That method takes only 1 ICollection<ICCFWork>
                // We're using ISerializable so this trick wont work there
                toSend = inputs[i] as ICollection<ICCFWork>;
                if (toSend != null)
                {
                    // The untouched original collection is what AfterCall maps results onto. If
                    // several collection arguments appear, the last one wins.
                    correlationState = toSend; // Record what we're sending so we can validate the results
                    ICollection<ICCFWork> newSchemas = new List<ICCFWork>();
                    // Build up a replicate so we preserve the chain
                    foreach (ICCFWork schema in toSend)
                    {
                        // Only name, versions and prefix are copied. Each copy is a new root
                        // schema with no classes, which satisfies the root-schema requirement
                        // described above.
                        ICCFWork newFile = new CCFWork(schema.Name, schema.VersionMajor, schema.VersionMinor, schema.NamespacePrefix);
                        newSchemas.Add(newFile);
                    }

                    inputs[i] = newSchemas;
                }
            }

            // Pass back our verification ic where we can
            return correlationState;
        }
    }

    /// <summary>
    /// Before the call, replaces schema collections with the matching schemas located through the
    /// preceding RepositoryConnection. After the call, replaces each returned class with a bare
    /// copy on a new schema.
    /// </summary>
    internal class RecreateSchemaParameterInspector : IParameterInspector
    {
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            ICollection<ICCLan> retVal = returnValue as ICollection<ICCLan>;
            if (retVal == null)
                return;

            ICollection<ICCLan> holder = new List<ICCLan>();
            foreach (ICCLan retItem in retVal)
            {
                // Only Name and IsStruct survive, so members of the returned class are not copied.
                ICCLan copy = new CCLan(retItem.Name, retItem.IsStruct);
                ICCFWork copySch = new CCFWork(retItem.Schema.Name, retItem.Schema.VersionMajor,
                    retItem.Schema.VersionMinor, retItem.Schema.NamespacePrefix);
                copySch.AddClass(copy);

                holder.Add(copy);
            }

            // returnValue cannot be reassigned from here, so the collection is cleared and
            // refilled in place.
            retVal.Clear();
            foreach (ICCLan item in holder)
            {
                retVal.Add(item);
            }
        }

        public object BeforeCall(string operationName, object[] inputs)
        {
            RepositoryConnection rep = null;
            ICollection<ICCFWork> schemas = null;
            for (int i = 0; i < inputs.Length; i++)
            {
                // Shouldnt get any calls without the repository object being specified first
                // which is why the code below doesnt handle that case
                object value = inputs[i];

                // As in RecreateClassParameterInspector, only collections after the first
                // RepositoryConnection are rewritten.
                if (rep == null)
                {
                    rep = value as RepositoryConnection;
                    if (rep != null)
                        continue;
                }

                if (rep != null)
                {
                    schemas = value as ICollection<ICCFWork>;
                    if (schemas != null)
                    {
                        ICollection<ICCFWork> newList = new List<ICCFWork>();
                        foreach (ICCFWork schema in schemas)
                        {
                            ICCFWork repFile = CCLObj.CCLObj.LocateSchema(schema.FullName, SchemaMatchType.MatchMajorMinorExactly, null, rep);

                            // Schemas that the repository cannot match exactly on major and minor
                            // version are left out of the list sent.
                            if (repFile != null)
                                newList.Add(repFile);
                        }

                        inputs[i] = newList;
                    }
                }
            }

            return null;
        }
    }
}
