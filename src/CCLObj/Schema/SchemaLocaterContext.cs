using System.Collections.Generic;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A schema context that carries its own locaters. <see cref="CCLObj.LocateSchema"/> asks them,
    /// in their order, before the registered locaters.
    /// </summary>
    public class SchemaLocaterContext
    {
        private readonly List<ICCFWorkLocater> m_locaters = new List<ICCFWorkLocater>();

        /// <summary>
        /// Creates a context without locaters.
        /// </summary>
        public SchemaLocaterContext()
        {
        }

        /// <summary>
        /// The locaters of this context.
        /// </summary>
        public IList<ICCFWorkLocater> Locaters
        {
            get { return m_locaters; }
        }
    }
}
