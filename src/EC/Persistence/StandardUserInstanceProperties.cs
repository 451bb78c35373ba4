/*
 * Two descriptors, for user groups and for users, each exposing string-valued properties tied to a
 * custom attribute of an ICCLan. Their constructors are private, so an instance comes only from
 * the static GetStandardProperties: it looks up the custom attribute named by the type's own
 * constant, returns null when none exists, and otherwise passes a new, empty descriptor with the
 * attribute to SetCCLanPropertyNamesInDescriptor before returning it. The properties have internal
 * setters, so code outside the assembly can only read them.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.EC.Persistence
{    /// <summary>
     /// Describes the standard properties of user group instances.
     /// </summary>
    public class UserGroupPropertiesDescriptor : StandardPropertiesDescriptor
    {
        /// <summary>
        /// Equals the helper's CustomAttributeUserGroupProperties; this copy is the one the lookup
        /// below uses.
        /// </summary>
        internal const string CustomAttributeUserGroupProperties = "IdentificationOfUserGroupProperties";

        #region Private Members
        /// <summary>
        /// Each field stays null until its internal setter runs; no defaults are assigned.
        /// </summary>
        private string m_nameProperty;
	   
		private string m_descriptionProperty;
	   
		private string m_securityContextProperty;
		private string m_isSecurityGroupProperty;
        #endregion

        /// <summary>
        /// Private, so only code in this class can construct one, which here is
        /// GetStandardProperties.
        /// </summary>
        private UserGroupPropertiesDescriptor()
        {
        }

        #region Public Properties

		[ExpectedType("System.String")]
		public string Name
		{
		   get { return m_nameProperty; }
		   internal set { m_nameProperty = value; }
		}
	
		[ExpectedType("System.String")]
		public string Description
		{
		   get { return m_descriptionProperty; }
		   internal set { m_descriptionProperty = value; }
		}
	
		[ExpectedType("System.String")]
		public string SecurityContext
		{
		   get { return m_securityContextProperty; }
		   internal set { m_securityContextProperty = value; }
		}

		/// <summary>
		/// Typed as string although its ExpectedType attribute names System.Boolean, so that
		/// attribute does not give this property's own C# type.
		/// </summary>
		[ExpectedType("System.Boolean")]
		public string IsSecurityGroup
		{
			get { return m_isSecurityGroupProperty; }
		   internal set { m_isSecurityGroupProperty = value; }
		}

        #endregion


        /// <summary>
        /// The new modifier hides the base class's static GetStandardProperties, so the descriptor
        /// returned depends on the class named in the call. A null ccLan throws a
        /// NullReferenceException at the lookup.
        /// </summary>
        internal static new UserGroupPropertiesDescriptor GetStandardProperties(ICCLan ccLan)
        {
            ICCLInstance attribute =
               ccLan.GetCustomAttributes(CustomAttributeCCLName, CustomAttributeUserGroupProperties);

            // Without the custom attribute no descriptor is built, and callers get null rather
            // than an empty descriptor.
            if (attribute == null)
                return null;

            UserGroupPropertiesDescriptor desc = new UserGroupPropertiesDescriptor();

            StandardPropertiesDescriptor.SetCCLanPropertyNamesInDescriptor(ccLan, attribute, desc);

            return desc;
        }
    }

    /// <summary>
    /// Describes the standard properties of user instances.
    /// </summary>
    public class UserPropertiesDescriptor : StandardPropertiesDescriptor
    {
        /// <summary>
        /// Same string as the helper's CustomAttributeUserProperties; GetStandardProperties below
        /// uses this copy.
        /// </summary>
        internal const string CustomAttributeUserProperties = "IdentificationOfUserProperties";

        #region Private Members
        private string m_nameProperty;
	   
		private string m_descriptionProperty;
	   
		private string m_securityContextProperty;
	   
		private string m_loginIdentifierProperty;
	   
		private string m_primaryEmailProperty;
	   
		private string m_secondaryEmailProperty;
	   
		private string m_homePhoneProperty;
	   
		private string m_workPhoneProperty;
	   
		private string m_mobilePhoneProperty;
	   
		private string m_textMessagingNumberProperty;
        #endregion

        /// <summary>
        /// Private for the same reason as the user group descriptor's constructor.
        /// </summary>
        private UserPropertiesDescriptor()
        {
        }

        #region Public Properties

		[ExpectedType("System.String")]
		public string Name
		{
		   get { return m_nameProperty; }
		   internal set { m_nameProperty = value; }
		}
	
		[ExpectedType("System.String")]
		public string Description
		{
		   get { return m_descriptionProperty; }
		   internal set { m_descriptionProperty = value; }
		}
	
		[ExpectedType("System.String")]
		public string SecurityContext
		{
		   get { return m_securityContextProperty; }
		   internal set { m_securityContextProperty = value; }
		}
	
		[ExpectedType("System.String")]
		public string LoginIdentifier
		{
		   get { return m_loginIdentifierProperty; }
		   internal set { m_loginIdentifierProperty = value; }
		}
	
		[ExpectedType("System.String")]
		public string PrimaryEmail
		{
		   get { return m_primaryEmailProperty; }
		   internal set { m_primaryEmailProperty = value; }
		}
	
		[ExpectedType("System.String")]
		public string SecondaryEmail
		{
		   get { return m_secondaryEmailProperty; }
		   internal set { m_secondaryEmailProperty = value; }
		}
	
		[ExpectedType("System.String")]
		public string HomePhone
		{
		   get { return m_homePhoneProperty; }
		   internal set { m_homePhoneProperty = value; }
		}
	
		[ExpectedType("System.String")]
		public string WorkPhone
		{
		   get { return m_workPhoneProperty; }
		   internal set { m_workPhoneProperty = value; }
		}
	
		[ExpectedType("System.String")]
		public string MobilePhone
		{
		   get { return m_mobilePhoneProperty; }
		   internal set { m_mobilePhoneProperty = value; }
		}
	
		[ExpectedType("System.String")]
		public string TextMessagingNumber
		{
		   get { return m_textMessagingNumberProperty; }
		   internal set { m_textMessagingNumberProperty = value; }
		}

        #endregion

        /// <summary>
        /// Same steps as the user group version, keyed by CustomAttributeUserProperties: null
        /// without the attribute, otherwise a new descriptor passed through
        /// SetCCLanPropertyNamesInDescriptor.
        /// </summary>
        internal static new UserPropertiesDescriptor GetStandardProperties(ICCLan ccLan)
        {
            ICCLInstance attribute =
               ccLan.GetCustomAttributes(CustomAttributeCCLName, CustomAttributeUserProperties);

            if (attribute == null)
                return null;

            UserPropertiesDescriptor desc = new UserPropertiesDescriptor();

            StandardPropertiesDescriptor.SetCCLanPropertyNamesInDescriptor(ccLan, attribute, desc);

            return desc;
        }

    }
}
