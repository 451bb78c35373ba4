using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// The instances written or read during one top-level serialization of an instance, so that an
    /// instance met again is written as a reference to its first occurrence and read back as the
    /// same object, and each relationship is written once. The context lives on the thread from
    /// the outermost WriteXml or ReadXml call until that call returns.
    /// </summary>
    internal sealed class InstanceXmlContext
    {
        [ThreadStatic]
        private static InstanceXmlContext s_writing;

        [ThreadStatic]
        private static InstanceXmlContext s_reading;

        private readonly bool m_writing;
        private int m_depth;
        private readonly Dictionary<object, string> m_ids = new Dictionary<object, string>(ReferenceComparer.Instance);
        private readonly Dictionary<string, ICCLInstance> m_instances = new Dictionary<string, ICCLInstance>();
        private readonly HashSet<object> m_writtenRelationships = new HashSet<object>(ReferenceComparer.Instance);

        private InstanceXmlContext(bool writing)
        {
            m_writing = writing;
        }

        /// <summary>
        /// Enters the writing context of the thread, creating it for the outermost call.
        /// </summary>
        internal static InstanceXmlContext EnterWriting()
        {
            if (s_writing == null)
            {
                s_writing = new InstanceXmlContext(true);
            }
            s_writing.m_depth++;
            return s_writing;
        }

        /// <summary>
        /// Enters the reading context of the thread, creating it for the outermost call.
        /// </summary>
        internal static InstanceXmlContext EnterReading()
        {
            if (s_reading == null)
            {
                s_reading = new InstanceXmlContext(false);
            }
            s_reading.m_depth++;
            return s_reading;
        }

        /// <summary>
        /// Leaves the context; the outermost call ends it.
        /// </summary>
        internal void Leave()
        {
            if (--m_depth > 0)
            {
                return;
            }

            if (m_writing)
            {
                s_writing = null;
            }
            else
            {
                s_reading = null;
            }
        }

        /// <summary>
        /// Gives an instance being written its id.
        /// </summary>
        internal string Register(ICCLInstance instance)
        {
            string id = (m_ids.Count + 1).ToString(CultureInfo.InvariantCulture);
            m_ids[instance] = id;
            return id;
        }

        /// <summary>
        /// Gets the id of an instance already written, or null.
        /// </summary>
        internal string GetId(ICCLInstance instance)
        {
            string id;
            return m_ids.TryGetValue(instance, out id) ? id : null;
        }

        /// <summary>
        /// Records an instance being read under the id it was written with.
        /// </summary>
        internal void Register(string id, ICCLInstance instance)
        {
            if (id != null)
            {
                m_instances[id] = instance;
            }
        }

        /// <summary>
        /// Gets the instance read under an id.
        /// </summary>
        internal ICCLInstance Find(string id)
        {
            return m_instances[id];
        }

        /// <summary>
        /// Records that a relationship is written.
        /// </summary>
        /// <returns>false when it was written before.</returns>
        internal bool MarkWritten(ICCLRelationshipInstance relationship)
        {
            return m_writtenRelationships.Add(relationship);
        }

        /// <summary>
        /// Compares objects by reference.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
