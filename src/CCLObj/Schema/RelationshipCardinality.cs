using System;
using System.Globalization;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A cardinality given by its limits. Cardinalities are equal when their limits are, so any
    /// <see cref="ICCLRelationshipCardinality"/> compares with <c>==</c> to the common ones below.
    /// </summary>
    public class RelationshipCardinality : ICCLRelationshipCardinality
    {
        private static readonly RelationshipCardinality s_zeroOne = new RelationshipCardinality(0, 1);
        private static readonly RelationshipCardinality s_oneOne = new RelationshipCardinality(1, 1);
        private static readonly RelationshipCardinality s_zeroMany = new RelationshipCardinality(0, int.MaxValue);

        private readonly int m_lowerLimit;
        private readonly int m_upperLimit;

        /// <summary>
        /// Creates a cardinality; <see cref="int.MaxValue"/> as the upper limit means unbounded.
        /// </summary>
        public RelationshipCardinality(int lowerLimit, int upperLimit)
        {
            if (lowerLimit < 0 || upperLimit < lowerLimit || upperLimit == 0)
            {
                throw ThrowingPolicy.Apply(new ArgumentOutOfRangeException("upperLimit",
                    string.Format(CultureInfo.InvariantCulture, "Invalid cardinality ({0},{1})", lowerLimit, upperLimit)));
            }

            m_lowerLimit = lowerLimit;
            m_upperLimit = upperLimit;
        }

        /// <summary>
        /// None or one instance.
        /// </summary>
        public static RelationshipCardinality ZeroOne
        {
            get { return s_zeroOne; }
        }

        /// <summary>
        /// Exactly one instance.
        /// </summary>
        public static RelationshipCardinality OneOne
        {
            get { return s_oneOne; }
        }

        /// <summary>
        /// Any number of instances.
        /// </summary>
        public static RelationshipCardinality ZeroMany
        {
            get { return s_zeroMany; }
        }

        /// <summary>
        /// The least number of instances.
        /// </summary>
        public int LowerLimit
        {
            get { return m_lowerLimit; }
        }

        /// <summary>
        /// The greatest number of instances; <see cref="int.MaxValue"/> when unbounded.
        /// </summary>
        public int UpperLimit
        {
            get { return m_upperLimit; }
        }

        /// <summary>
        /// Tells whether two cardinalities have the same limits.
        /// </summary>
        public static bool operator ==(ICCLRelationshipCardinality left, RelationshipCardinality right)
        {
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return ReferenceEquals(left, null) && ReferenceEquals(right, null);
            }
            return left.LowerLimit == right.LowerLimit && left.UpperLimit == right.UpperLimit;
        }

        /// <summary>
        /// Tells whether two cardinalities have different limits.
        /// </summary>
        public static bool operator !=(ICCLRelationshipCardinality left, RelationshipCardinality right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Tells whether the object is a cardinality with the same limits.
        /// </summary>
        public override bool Equals(object obj)
        {
            ICCLRelationshipCardinality other = obj as ICCLRelationshipCardinality;
            return other != null && other == this;
        }

        /// <summary>
        /// Returns a hash code from the limits.
        /// </summary>
        public override int GetHashCode()
        {
            return m_lowerLimit * 31 ^ m_upperLimit;
        }

        /// <summary>
        /// Returns the limits as "(lower,upper)", with "N" for unbounded.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1})", m_lowerLimit,
                m_upperLimit == int.MaxValue ? "N" : m_upperLimit.ToString(CultureInfo.InvariantCulture));
        }
    }
}
