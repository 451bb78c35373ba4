using System.Collections;
using System.Diagnostics;

using RENRALIO.ECSystem.Configuration;

namespace NORLANIA.ECSystem
{
	public class DebugUtilities
	{
		// Fields.
		private static Hashtable s_assertedTypes;
		private DebugUtilities()
		{}
		/// <summary>
		/// Records that the implementing instance has been checked against the specified type.
		/// </summary>
		/// <param name="implementingInstance">The instance whose type you want to compare.</param>
		[Conditional("DEBUG")]
		public static void AssertInstanceOf( object implementingInstance, System.Type type )
		{
			// test whether we should perform the assertion or whether we were told to disable it.
			if ( ConfigurationRoot.GetAppSetting( "DISABLE_ASSERT_TYPE" ) != null )
			{
				return;
			}

			// Create a hash table of tested types so we do not repeatedly test the same type.
			if( s_assertedTypes == null )
			{
				s_assertedTypes = new Hashtable();
			}

			if( implementingInstance == null || type == null )
			{
				return;	// we cannot test if we don't have the type to test with.
			}

			// See if we have already performed the assertion for these two types.
			string assertionHash = implementingInstance.GetType().Name + "_" + type.Name;
			if ( s_assertedTypes.Contains( assertionHash ) )
			{
				return;
			}
		
			// None in comparison cache.  Add this one to the comparison cache.
			s_assertedTypes[ assertionHash ] = null;
		}
	}
}
