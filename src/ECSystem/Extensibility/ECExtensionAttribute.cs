using System;

namespace RENRALIO.ECSystem.Extensibility
{
    /// <summary>
    /// Marks the class as an extension class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ECExtensionAttribute : Attribute
    {
        /// <summary>
        /// This defaults to true, so an extension class is constructed and cached unless the
        /// attribute explicitly sets ConstructInstance to false.
        /// </summary>
        private bool m_DoConstructInstance = true;

        /// <summary>
        /// Marks the class as an extension class.
        /// </summary>
        public ECExtensionAttribute()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the extension directory should construct the object instance and cache it away.
        /// </summary>
        /// <value>A value indicating whether the extension directory should construct the object instance and cache it away.</value>
        public virtual bool ConstructInstance
        {
            // This property is virtual so that derived attributes can decide construction per
            // extension type.
            get { return m_DoConstructInstance; }
            set { m_DoConstructInstance = value; }
        }
    }
}
