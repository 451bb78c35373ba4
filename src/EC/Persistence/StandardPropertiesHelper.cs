/*
 * Static entry points that forward an ICCLan to each descriptor type's GetStandardProperties and
 * return the result unchanged.
 */
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// This helper class contains methods that wrap whether or not standard properties are available in the database. Standard
    /// properties are User-defined properties defined for an application.
    /// </summary>
    public static class StandardPropertiesHelper
    {
        /// <summary>
        /// Custom attribute names; the user and user group values equal the internal constants that
        /// UserPropertiesDescriptor and UserGroupPropertiesDescriptor pass to GetCustomAttributes.
        /// </summary>
        public const string CustomAttributeFileProperties = "FileDependentProperties";
        public const string CustomAttributeFolderProperties = "FolderDependentProperties";
        public const string CustomAttributeUserProperties = "IdentificationOfUserProperties";
        public const string CustomAttributeUserGroupProperties = "IdentificationOfUserGroupProperties";

        public static FilePropertiesDescriptor GetFilePropertiesDescriptor(ICCLan ccLan)
        {
            return FilePropertiesDescriptor.GetStandardProperties(ccLan);
        }

        public static FolderPropertiesDescriptor GetFolderPropertiesDescriptor(ICCLan ccLan)
        {
            return FolderPropertiesDescriptor.GetStandardProperties(ccLan);
        }

        /// <summary>
        /// Returns null when the ICCLan has no user custom attribute, since
        /// UserPropertiesDescriptor.GetStandardProperties does.
        /// </summary>
        public static UserPropertiesDescriptor GetUserPropertiesDescriptor(ICCLan ccLan)
        {
            return UserPropertiesDescriptor.GetStandardProperties(ccLan);
        }

        /// <summary>
        /// Null in the same way when the user group attribute is absent.
        /// </summary>
        public static UserGroupPropertiesDescriptor GetUserGroupPropertiesDescriptor(ICCLan ccLan)
        {
            return UserGroupPropertiesDescriptor.GetStandardProperties(ccLan);
        }

    }
}
