using System;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.EC.Persistence
{
	/// <summary>
	/// Helper class to handle persistinng file dependent properties along with their secondary storage.
	/// </summary>
	[Obsolete( "Deprecated: Use the StandardPropertiesHelper class instead." )]
	public class FilePropertiesHelper
	{
		/// <summary>
		/// Name of the custom attributes on Ec Categories to define dependent properties.
		/// </summary>
		[Obsolete( "Deprecated: Use StandardPropertiesHelper.CUSTOM_ATTRIBUTE_FILE_PROPERTIES instead." )]
		public const string CUSTOM_ATTRIBUTE_FILE_PROPERTIES = "FileDependentProperties";

		/// <summary>
		/// Gets the standard properties.
		/// </summary>
		/// <param name="ccLan">The cc lan.</param>
		/// <returns><see cref="FilePropertiesDescriptor"/></returns>
		public static FilePropertiesDescriptor GetStandardProperties( ICCLan ccLan )
		{
			// Only forwards to FilePropertiesDescriptor; the type is obsolete, so new code should
			// call StandardPropertiesHelper, though the result matches calling
			// FilePropertiesDescriptor directly.
			return FilePropertiesDescriptor.GetStandardProperties( ccLan );
		}
	}
}
