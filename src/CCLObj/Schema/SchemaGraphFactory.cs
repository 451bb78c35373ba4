using System;
using System.Collections.Generic;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// Builds <see cref="SchemaGraph"/> objects.
    /// </summary>
    public static class SchemaGraphFactory
    {
        /// <summary>
        /// Returns the graph of the schemas and of every schema they refer to, directly or not.
        /// </summary>
        public static SchemaGraph Create(ICCFWork[] schemas)
        {
            if (schemas == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("schemas"));
            }

            List<ICCFWork> graph = new List<ICCFWork>();
            foreach (ICCFWork schema in schemas)
            {
                if (schema == null)
                {
                    throw ThrowingPolicy.Apply(new ArgumentNullException("schemas"));
                }
                CCFWorkHelper.AddReferencedSchemas(schema, graph, new List<ICCFWork>());
            }
            return new SchemaGraph(graph);
        }
    }
}
