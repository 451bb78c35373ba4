using System;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
	/// <summary>
	/// Makes it easy for SecondaryStorageDeclaration realizations to arrange for the k:v pairs represented by <see cref="MonikerDescriptor"/>
	/// instances to be properly verified whenever <see cref="ECFramework"/> requests that operation.
	/// </summary>
	public class PermanentMonikerDescriptorAccessor : Collections.NamedValueAccessor<PermanentMonikerDescriptorAccessor, MonikerDescriptor>
	{
		// No added behaviour; just providing the expected type bindings.
	}

	/// <summary>
	/// Makes it easy for SecondaryStorageDeclaration realizations to arrange for the k:v pairs represented by <see cref="MonikerDescriptor"/>
	/// instances to be properly verified whenever <see cref="ECFramework"/> requests that operation.
	/// </summary>
	public class LocationMonikerDescriptorAccessor : Collections.NamedValueAccessor<LocationMonikerDescriptorAccessor, MonikerDescriptor>
	{
		// No added behaviour; just providing the expected type bindings.
	}

	/// <summary>
	/// Represents all information needed to save a moniker.
	/// This class is primarily used when
	/// storing an EC-manageable file as a secondary-storages entry as part of the post
	/// creation-and-modification workflow.
	/// </summary>
	/// <seealso cref="StreamBackedDescriptor"/>
	/// <seealso cref="FolderBackedDescriptor"/>
	[Serializable]
	public class MonikerDescriptor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MonikerDescriptor"/> class using the indicated parameter values.
		/// </summary>
		public MonikerDescriptor( string moniker )
		{
			// Null is refused both here and in the setter, so Moniker is never null; an empty
			// string is still accepted.
			if ( moniker == null ) throw ThrowingPolicy.Apply( new ArgumentNullException( "moniker" ) );
			m_moniker = moniker;
		}

		public string Moniker
		{
			get { return m_moniker; }
			// The setter repeats the constructor check so the non-null rule holds for the whole
			// life of the instance.
			set { if ( value == null ) throw ThrowingPolicy.Apply( new ArgumentNullException( "value" ) ); m_moniker = value; }
		}

		private string m_moniker;
	}
}
