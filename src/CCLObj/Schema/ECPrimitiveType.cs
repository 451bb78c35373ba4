using System;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A primitive type given by its name and the CLR type of its values. The instances are the
    /// primitive types of <see cref="CCLObj"/>.
    /// </summary>
    internal sealed class ECPrimitiveType : IECPrimitiveType
    {
        private readonly string m_name;
        private readonly Type m_nativeType;

        /// <summary>
        /// Creates the primitive type.
        /// </summary>
        internal ECPrimitiveType(string name, Type nativeType)
        {
            m_name = name;
            m_nativeType = nativeType;
        }

        /// <summary>
        /// The name of the type, for example "string".
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The label of the type, its name.
        /// </summary>
        public string DisplayLabel
        {
            get { return m_name; }
        }

        /// <summary>
        /// The CLR type of the values.
        /// </summary>
        public Type NativeCLRType
        {
            get { return m_nativeType; }
        }

        /// <summary>
        /// Returns the name of the type.
        /// </summary>
        public override string ToString()
        {
            return m_name;
        }
    }
}
