using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// The custom attributes attached to one schema, class or property: at most one per class,
    /// in the order they were first attached.
    /// </summary>
    internal sealed class CustomAttributeCollection
    {
        private readonly List<ICCLInstance> m_attributes = new List<ICCLInstance>();

        /// <summary>
        /// The attributes attached here, read-only.
        /// </summary>
        internal IList<ICCLInstance> Local
        {
            get { return new ReadOnlyCollection<ICCLInstance>(m_attributes); }
        }

        /// <summary>
        /// Attaches the attribute, in the place of the one of the same class if there is one.
        /// </summary>
        internal void Set(ICCLInstance customAttribute)
        {
            if (customAttribute == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("customAttribute"));
            }

            for (int i = 0; i < m_attributes.Count; i++)
            {
                if (HaveSameClass(m_attributes[i], customAttribute))
                {
                    m_attributes[i] = customAttribute;
                    return;
                }
            }
            m_attributes.Add(customAttribute);
        }

        /// <summary>
        /// Returns the attached attributes followed by those inherited whose class is not among
        /// them yet.
        /// </summary>
        internal ICCLInstance[] With(IEnumerable<ICCLInstance[]> inherited)
        {
            List<ICCLInstance> all = new List<ICCLInstance>(m_attributes);
            foreach (ICCLInstance[] attributes in inherited)
            {
                foreach (ICCLInstance attribute in attributes)
                {
                    if (!all.Exists(delegate(ICCLInstance present) { return HaveSameClass(present, attribute); }))
                    {
                        all.Add(attribute);
                    }
                }
            }
            return all.ToArray();
        }

        /// <summary>
        /// Returns the first attribute whose class has the name and belongs to the schema of the
        /// name, or null.
        /// </summary>
        internal static ICCLInstance Find(IEnumerable<ICCLInstance> attributes, string schemaName, string className)
        {
            foreach (ICCLInstance attribute in attributes)
            {
                ICCLan ccLan = attribute.ClassDefinition;
                if (ccLan != null && ccLan.Name == className && ccLan.Schema != null && ccLan.Schema.Name == schemaName)
                {
                    return attribute;
                }
            }
            return null;
        }

        private static bool HaveSameClass(ICCLInstance first, ICCLInstance second)
        {
            ICCLan firstClass = first.ClassDefinition;
            ICCLan secondClass = second.ClassDefinition;
            if (firstClass == null || secondClass == null)
            {
                return firstClass == secondClass;
            }
            return CCLanHelper.AreEqual(firstClass, secondClass);
        }
    }
}
