using System.Collections.Generic;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// Analyzes the class hierarchy of a set of schemas once, so that the classes derived from a
    /// class can be listed.
    /// </summary>
    public class CCFWorkAnalyzer
    {
        private readonly Dictionary<string, CCLanDescriptor> m_descriptors = new Dictionary<string, CCLanDescriptor>();

        /// <summary>
        /// Analyzes the classes of the schemas.
        /// </summary>
        /// <param name="includeReferencedSchemas">Whether the classes of the schemas those refer to are analyzed too.</param>
        /// <param name="schemas">The schemas to analyze.</param>
        public CCFWorkAnalyzer(bool includeReferencedSchemas, ICCFWork[] schemas)
        {
            List<ICCFWork> analyzed = new List<ICCFWork>();
            foreach (ICCFWork schema in schemas)
            {
                if (includeReferencedSchemas)
                {
                    CCFWorkHelper.AddReferencedSchemas(schema, analyzed, new List<ICCFWork>());
                }
                else if (!analyzed.Contains(schema))
                {
                    analyzed.Add(schema);
                }
            }

            foreach (ICCFWork schema in analyzed)
            {
                foreach (ICCLan ccLan in schema.GetClasses())
                {
                    CCLanDescriptor descriptor = GetOrAddDescriptor(ccLan);
                    foreach (ICCLan baseClass in ccLan.BaseClasses)
                    {
                        GetOrAddDescriptor(baseClass).AddDerivedClass(descriptor);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the descriptor of an analyzed class, or of a base class of one. Throws
        /// <see cref="CCLObjException.ClassNotFound"/> for any other class.
        /// </summary>
        public CCLanDescriptor GetClassDescriptor(ICCLan ccLan)
        {
            CCLanDescriptor descriptor;
            if (!m_descriptors.TryGetValue(GetKey(ccLan), out descriptor))
            {
                throw ThrowingPolicy.Apply(new CCLObjException.ClassNotFound(ccLan.ToString()));
            }
            return descriptor;
        }

        private CCLanDescriptor GetOrAddDescriptor(ICCLan ccLan)
        {
            string key = GetKey(ccLan);
            CCLanDescriptor descriptor;
            if (!m_descriptors.TryGetValue(key, out descriptor))
            {
                descriptor = new CCLanDescriptor(ccLan);
                m_descriptors.Add(key, descriptor);
            }
            return descriptor;
        }

        private static string GetKey(ICCLan ccLan)
        {
            return (ccLan.Schema == null ? string.Empty : ccLan.Schema.FullName) + ":" + ccLan.Name;
        }

        /// <summary>
        /// What the analysis found about one class.
        /// </summary>
        public class CCLanDescriptor
        {
            private readonly ICCLan m_class;
            private readonly List<CCLanDescriptor> m_derived = new List<CCLanDescriptor>();

            internal CCLanDescriptor(ICCLan ccLan)
            {
                m_class = ccLan;
            }

            internal void AddDerivedClass(CCLanDescriptor derived)
            {
                if (!m_derived.Contains(derived))
                {
                    m_derived.Add(derived);
                }
            }

            /// <summary>
            /// Returns the analyzed classes that derive from the class, directly or not, each
            /// once: the direct ones first, then theirs.
            /// </summary>
            public IEnumerable<ICCLan> GetDerivedClasses()
            {
                List<CCLanDescriptor> found = new List<CCLanDescriptor>(m_derived);
                for (int i = 0; i < found.Count; i++)
                {
                    foreach (CCLanDescriptor derived in found[i].m_derived)
                    {
                        if (!found.Contains(derived) && derived != this)
                        {
                            found.Add(derived);
                        }
                    }
                }
                return found.ConvertAll(delegate(CCLanDescriptor descriptor) { return descriptor.m_class; });
            }
        }
    }
}
