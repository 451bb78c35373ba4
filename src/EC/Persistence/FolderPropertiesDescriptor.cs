using System;
using System.Diagnostics.CodeAnalysis;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

using ECCustomAttributeContainer=RENRALIO.CCLObj.Schema.IECCustomAttributeContainer;
using CCLInstance=RENRALIO.CCLObj.Instance.ICCLInstance;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Maps folder metadata to the stored property names declared by the class's
    /// FolderDependentProperties custom attribute.
    /// </summary>
    public class FolderPropertiesDescriptor : StandardPropertiesDescriptor
    {
        public const string CustomAttributeFolderProperties = "FolderDependentProperties";

        /// <summary>
        /// Filled by reflection, matching each attribute property's access string to one of these
        /// property names.
        /// </summary>
        private string m_folderNameProperty;
        private string m_dateCreatedProperty;
        private string m_dateModifiedProperty;
        private string m_isHiddenProperty;

        /// <summary>
        /// Property name on folder object containing the 
        /// folder name.
        /// </summary>
        [ExpectedType("System.String")]
        public string FolderName
        {
            get { return m_folderNameProperty; }
            internal set { m_folderNameProperty = value; }
        }
        /// <summary>
        /// Property name on folder object containing the folder's
        /// creation date.
        /// </summary>
        [ExpectedType("System.DateTime")]
        public string DateCreated
        {
            get { return m_dateCreatedProperty; }
            internal set { m_dateCreatedProperty = value; }
        }
        /// <summary>
        /// Property name on folder object containing the folder's
        /// modification date.
        /// </summary>
        [ExpectedType("System.DateTime")]
        public string DateModified
        {
            get { return m_dateModifiedProperty; }
            internal set { m_dateModifiedProperty = value; }
        }
        /// <summary>
        /// Property name on folder object containing the flag indicating
        /// whether or not a folder is HIDDEN.
        /// </summary>
        [ExpectedType("System.Boolean")]
        public string IsHidden
        {
            get { return m_isHiddenProperty; }
            internal set { m_isHiddenProperty = value; }
        }

        /// <summary>
        /// Retrieves a folder properties descriptor for a particular ccLan object.
        /// </summary>
        /// <param name="ccLan">The ccLan to consult.</param>
        /// <returns>A populated FolderPropertiesDescriptor</returns>
        internal static FolderPropertiesDescriptor GetStandardProperties(ICCLan ccLan)
        {
            CCLInstance customAttribute = ccLan.GetCustomAttributes(CustomAttributeCCLName, CustomAttributeFolderProperties);
            if (null == customAttribute)
            {
                return null;
            }

            FolderPropertiesDescriptor descriptor = new FolderPropertiesDescriptor();
            SetCCLanPropertyNamesInDescriptor(ccLan, customAttribute, descriptor);
            return descriptor;
        }

    }
}
