using System;
using System.Diagnostics.CodeAnalysis;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Instance;

using ECCustomAttributeContainer=RENRALIO.CCLObj.Schema.IECCustomAttributeContainer;
using CCLInstance=RENRALIO.CCLObj.Instance.ICCLInstance;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Finds and interprets the custom attribute 'FileDependentProperties' to discover the mapping between 
    /// the file meta data properties and the actual property names used for persistent storage.
    /// </summary>
    public class FilePropertiesDescriptor : StandardPropertiesDescriptor
    {
        /// <summary>
        /// Attribute class name looked up on a class to find its file metadata mapping.
        /// </summary>
        internal const string CustomAttributeFileProperties = "FileDependentProperties";

        /// <summary>
        /// Each field holds the name of a stored property on the class, not the file value itself.
        /// Each is filled by reflection when the attribute's property of the same name is not null.
        /// </summary>
        private string m_fileNameProperty;
        private string m_fileSizeProperty;
        private string m_dateCreatedProperty;
        private string m_dateModifiedProperty;
        private string m_isReadOnlyProperty;
        private string m_isHiddenProperty;

        /// <summary>
        /// Property name on file object containing the 
        /// filename.
        /// </summary>
        [ExpectedType("System.String")]
        public string FileName
        {
            get { return m_fileNameProperty; }
            internal set { m_fileNameProperty = value; }
        }
        /// <summary>
        /// Property name on file object containing the file's
        /// size.
        /// </summary>
        [ExpectedType("System.Int64")]
        public string FileSize
        {
            get { return m_fileSizeProperty; }
            internal set { m_fileSizeProperty = value; }
        }
        /// <summary>
        /// Property name on file object containing the file's
        /// creation date.
        /// </summary>
        [ExpectedType("System.DateTime")]
        public string DateCreated
        {
            get { return m_dateCreatedProperty; }
            internal set { m_dateCreatedProperty = value; }
        }
        /// <summary>
        /// Property name on file object containing the file's
        /// modification date.
        /// </summary>
        [ExpectedType("System.DateTime")]
        public string DateModified
        {
            get { return m_dateModifiedProperty; }
            internal set { m_dateModifiedProperty = value; }
        }
        /// <summary>
        /// Property name on file object containing the flag indicating
        /// whether or not a file is READONLY.
        /// </summary>
        [ExpectedType("System.Boolean")]
        public string IsReadOnly
        {
            get { return m_isReadOnlyProperty; }
            internal set { m_isReadOnlyProperty = value; }
        }
        /// <summary>
        /// Property name on file object containing the flag indicating
        /// whether or not a file is HIDDEN.
        /// </summary>
        [ExpectedType("System.Boolean")]
        public string IsHidden
        {
            get { return m_isHiddenProperty; }
            internal set { m_isHiddenProperty = value; }
        }

        /// <summary>
        /// Retrieves a file properties descriptor for a particular ccLan object. 
        /// </summary>
        /// <param name="ccLan">The ccLan to consult.</param>
        /// <returns>A populated FilePropertiesDescriptor.</returns>
        internal static FilePropertiesDescriptor GetStandardProperties(ICCLan ccLan)
        {
            CCLInstance customAttribute = ccLan.GetCustomAttributes(CustomAttributeCCLName, CustomAttributeFileProperties);
            if (null == customAttribute)
            {
                return null;
            }

            FilePropertiesDescriptor descriptor = new FilePropertiesDescriptor();
            SetCCLanPropertyNamesInDescriptor(ccLan, customAttribute, descriptor);
            return descriptor;
        }
    }
}
