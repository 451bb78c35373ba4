using System;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// The type of an array property: its element type and the number of elements allowed.
    /// </summary>
    public class ECArrayType : IECArrayType
    {
        private readonly IECType m_elementType;
        private int m_minOccurs;
        private int m_maxOccurs = int.MaxValue;

        /// <summary>
        /// Creates an array type of the element type, with any number of elements allowed.
        /// </summary>
        public ECArrayType(IECType elementType)
        {
            if (elementType == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("elementType"));
            }
            m_elementType = elementType;
        }

        /// <summary>
        /// The name of the type: the element type's name followed by "[]".
        /// </summary>
        public virtual string Name
        {
            get { return m_elementType.Name + "[]"; }
        }

        /// <summary>
        /// The label of the type: the element type's label followed by "[]".
        /// </summary>
        public virtual string DisplayLabel
        {
            get { return m_elementType.DisplayLabel + "[]"; }
        }

        /// <summary>
        /// The type of the elements.
        /// </summary>
        public IECType ElementType
        {
            get { return m_elementType; }
        }

        /// <summary>
        /// The least number of elements.
        /// </summary>
        public int MinOccurs
        {
            get { return m_minOccurs; }
            set { m_minOccurs = value; }
        }

        /// <summary>
        /// The greatest number of elements; <see cref="int.MaxValue"/> when unbounded.
        /// </summary>
        public int MaxOccurs
        {
            get { return m_maxOccurs; }
            set { m_maxOccurs = value; }
        }

        /// <summary>
        /// Returns the name of the type.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
