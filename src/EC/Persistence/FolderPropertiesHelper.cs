using System;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.EC.Persistence
{
	/// <summary>
	/// Helper class to handle folder dependent properties along with their secondary folder storage.
	/// </summary>
	[Obsolete( "Deprecated: Use the StandardPropertiesHelper class instead." )]
	public class FolderPropertiesHelper
	{
		/// <summary>
		/// Name of the custom attributes on Ec Categories to define dependent properties.
		/// </summary>
		[Obsolete( "Deprecated: Use StandardPropertiesHelper.CUSTOM_ATTRIBUTE_FOLDER_PROPERTIES instead." )]
		public const string CUSTOM_ATTRIBUTE_FOLDER_PROPERTIES = "FolderDependentProperties";

		/// <summary>
		/// Gets the standard properties.
		/// </summary>
		/// <param name="ccLan">The cc lan.</param>
		/// <returns><see cref="FolderPropertiesDescriptor"/></returns>
		public static FolderPropertiesDescriptor GetStandardProperties( ICCLan ccLan )
		{
			// Only forwards to FolderPropertiesDescriptor; the type is obsolete, so new code
			// should call StandardPropertiesHelper, though the result matches calling
			// FolderPropertiesDescriptor directly.
			return FolderPropertiesDescriptor.GetStandardProperties( ccLan );
		}
	}
}
