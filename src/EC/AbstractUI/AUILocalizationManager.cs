using System.Text;

using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// Represents a manager for localized string resources used by the
	/// various AUI classes and the LocalizationExtensionManager class.
	/// </summary>
	public sealed class AUILocalizationManager
	{
		/// <summary>
		/// Private constructor: only the static members are usable.
		/// </summary>
		private AUILocalizationManager() {}
		
	// Public Static Methods
		/// <summary>
		/// Gets a string resource from the available <see cref="AUILocalizationExtension"/>
		/// implementations, the one with the highest priority first.
		/// </summary>
		/// <param name="key">resource key.</param>
		/// <param name="extendedParameters">a collection of extended parameters.</param>
		/// <returns>a string resource, or null if no extension provides one.</returns>
		public static string
		GetString(string key,
		          IExtendedParameters extendedParameters)
		{
			AUILocalizationExtension [ ] extensions	= null;
			
			// Get the implementation of the AUILocalizationExtension inside of this assembly, see Shared Implementations.
			extensions	= ECSystem.Extensibility.ExtensionDirectory.GetSharedImplementationsOf( typeof( AUILocalizationExtension ) ) as AUILocalizationExtension [ ];

			// With no extensions, or a result that is not an array of this type, null is returned.
			if ( extensions != null && extensions.Length > 0 )
			{
				// Sorts the array in place, highest priority first; extensions with equal priority
				// have no guaranteed order.
				SortExtensionsByPriority( extensions );
				
				foreach ( AUILocalizationExtension extension in extensions )
				{
					string value	= extension.GetString( key, extendedParameters );

					// An empty string counts as a miss, so a lower-priority extension gets a
					// chance to answer.
					if ( ! string.IsNullOrEmpty( value ) )
					{
						return value;
					}
				}
			}
			
			// Null means no extension returned a nonempty value.
			return null;
		}

		private static
		void
		SortExtensionsByPriority(AUILocalizationExtension [] extensions)
		{
			// Selection-style swap sort, quadratic in the count, which is fine for a few
			// extensions. For example, priorities 5, 9, 7 become 9, 7, 5.
			for ( int i = 0 ; i < extensions.Length ; i++ )
			{
				for ( int j = i + 1 ; j < extensions.Length ; j++ )
				{
					// Strict greater-than, so equal priorities are never swapped with each other.
					if ( extensions[ j ].Priority > extensions[ i ].Priority )
					{
						AUILocalizationExtension temp	= extensions[ i ];
						extensions[ i ]	= extensions[ j ];
						extensions[ j ]	= temp;
					}
				}
			}
		}
	}	// End of AUILocalizationManager
}	// End of namespace
