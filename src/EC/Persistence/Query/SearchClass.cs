using System;

using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence.Query
{
	/// <summary>
	/// A SearchClass pairs an object (CCLan class) with a flag that says whether to 
	/// search for members of exactly this CCLan class or instances of any CCLan
	/// derived from this class.
	/// </summary>
    /// <remarks>
    /// If IsPolymorphic is false, then a search must match exactly.  This allows a search
    /// for a specific policy class to not return versions embedded inside obj and
    /// group decorator classes.  
    /// </remarks>
    public class SearchClass
    {
		#region fields
		ICCLan m_searchClass;
        /// <summary>
        /// Defaults to false, so the one-argument constructor gives an exact-match search.
        /// </summary>
        bool m_isPolymorphic = false;
		#endregion fields

		#region constructors
		/// <summary>
		/// Construct a non-polymorphic search class.
		/// </summary>
		/// <param name="searchClass">the CCLan to search on. Can't be null.</param>
        public SearchClass(ICCLan searchClass)
        {
            if (searchClass == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("searchClass"));
            m_searchClass = searchClass;
        }

		/// <summary>
		/// Construct a search class.
		/// </summary>
		/// <param name="searchClass">the CCLan to search on. Can't be null.</param>
		/// <param name="isPolymorphic">whether class is polymorphic.</param>
        public SearchClass(ICCLan searchClass, bool isPolymorphic)
        {
            if (searchClass == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("searchClass"));
            m_searchClass = searchClass;
            this.m_isPolymorphic = isPolymorphic;
        }
		#endregion constructors

		#region public properties
		/// <summary>
		/// The CCLan class for this search.
		/// </summary>
        public ICCLan Class
        {
            get { return m_searchClass; }
            set
            {
                // Keeps the non-null rule that both constructors enforce.
                if(value == null)
                    throw ThrowingPolicy.Apply(new ArgumentNullException("value"));
                m_searchClass = value;
            }
        }

		/// <summary>
		/// Flag indicating if class is polymorphic.
		/// </summary>
        public bool IsPolymorphic
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return m_isPolymorphic; }
            [System.Diagnostics.DebuggerStepThrough]
            set { m_isPolymorphic = value; }
        }
		#endregion public properties

		#region equality and comparisons
		/// <summary>
		/// Test if the search class has the given name.
		/// </summary>
		/// <param name="name">the name to check against.</param>
		/// <returns>true if equal false otherwise</returns>
        public bool Equals(string name)
        {
            // Compares by name only, ignoring schema and polymorphism.
            return String.Compare(name, m_searchClass.Name, StringComparison.OrdinalIgnoreCase) == 0;
        }

		/// <summary>
		/// Test if the search class wraps the given schema class.
		/// </summary>
		/// <param name="ccLan">A CCLan to compare to.</param>
		/// <returns>true if equal false otherwise</returns>
		/// <exception cref="CCLObjException.ClassHasNoSchema"></exception>
        public bool Equals(ICCLan ccLan)
        {
            if (ccLan == null)
                return false;
            
            // A class without a schema cannot be compared by schema name, so this throws instead
            // of returning false.
            if (m_searchClass.Schema == null)
                throw ThrowingPolicy.Apply(new CCLObjException.ClassHasNoSchema(m_searchClass.Name));                  
            if (ccLan.Schema == null)
                throw ThrowingPolicy.Apply(new CCLObjException.ClassHasNoSchema(ccLan.Name));

            // Both schema full name and class name must match, case-insensitively; the same class
            // name in two schemas is not equal.
            return String.Compare(m_searchClass.Schema.FullName, ccLan.Schema.FullName, StringComparison.OrdinalIgnoreCase) == 0 &&
                String.Compare(ccLan.Name, m_searchClass.Name, StringComparison.OrdinalIgnoreCase) == 0;
        }

		/// <summary>
		/// Test if the given object is equal to this.  
		/// </summary>
        public override bool Equals(object obj)
        {
            // Exact type match, so a derived SearchClass never equals a base one.
            if (obj == null || obj.GetType() != this.GetType())
                return false;

            SearchClass otherObj = (SearchClass)obj;
            // Compares the other object's class against this class through the ICCLan overload, so
            // schema-less classes throw here rather than compare unequal.
            return otherObj.IsPolymorphic == this.IsPolymorphic &&
                otherObj.Equals(this.m_searchClass);
        }

		/// <summary>
		/// Return the hash code of this object.
		/// </summary>
        public override int GetHashCode()
        {
            // Hashes only the class name, case-sensitively, while equality ignores case; names
            // differing only in case may then hash differently despite comparing equal.
            return this.m_searchClass.Name.GetHashCode() * 29 + ((this.IsPolymorphic) ? 1 : 0);
        }
		#endregion equality and comparisons
    }

}
