using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using RENRALIO.Collections;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
	/// <summary>
	/// Represents all information needed to save the lock information about the entity represented by the indicated
	/// <see cref="PrimaryStorageObject"/> reference (a <see cref="Repository"/>). This class is primarily used when
	/// storing a lock-related information as part of the post creation-and-modification workflow.
	/// </summary>
	[Serializable]
	public class LockDescriptor : IExtendable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LockDescriptor"/> class using the indicated state.
		/// </summary>
		public LockDescriptor( LockState currentState, bool isTemporary, bool holdsLock, ICollection<string> owners )
		{
			// No argument is checked; owners may be null, and the collection is stored as passed,
			// so later changes by the caller show through LockOwners.
			m_currentState = currentState;
			m_isTemporary = isTemporary;
			m_holdsLock = holdsLock;
			m_owners = owners;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LockDescriptor"/> class using the indicated state.
		/// </summary>
		public LockDescriptor( LockState currentState, bool isTemporary, bool holdsLock, ICollection<string> owners,
							  OptimizedDictionary<object> extendedData ) : this( currentState, isTemporary, holdsLock, owners )
		{
			// This check runs only after the chained constructor has already assigned the other
			// fields.
			if ( extendedData == null ) throw ThrowingPolicy.Apply( new ArgumentNullException( "extendedData" ) );

			// With the shorter constructor this field stays null; the two accessors below are
			// handed that null as is.
			m_extendedData = extendedData;
		}

		/// <summary>
		/// Exposes the state of the <see cref="Repository"/> this descriptor is for.
		/// </summary>
		public LockState CurrentState
		{
			get { return m_currentState; }
		}

		/// <summary>
		/// Indicates whether the current lock set by the current EC user is supposed to be temporary or permanent.
		/// </summary>
		public bool IsTemporaryLock
		{
			get { return m_isTemporary; }
		}

		/// <summary>
		/// Indicates whether the active EC user holds the lock.
		/// </summary>
		public bool ActiveUserHoldsLock
		{
			get { return m_holdsLock; }
		}

		/// <summary>
		/// Exposes the <see cref="ECUser">IDs</see> of the ECUsers holding locks on the <see cref="Repository"/> this descriptor is for.
		/// </summary>
		public ICollection<string> LockOwners
		{
			get { return this.m_owners; }
		}

		/// <summary>
		/// Exposes an <see cref="IAddAndSetNamedValues{T}"/> helper object to use to set the extended data.
		/// </summary>
		public IAddAndSetNamedValues<object> ExtendedDataValueSetter
		{
			// The field is passed by ref so the helper can replace it, for instance creating the
			// dictionary on first write when it is still null.
			get { return OptimizedDictionary<object>.GetToAddAndSetNamedValues( ref m_extendedData ); }
		}

		/// <summary>
		/// Exposes an <see cref="IReadAndRemoveNamedValues{T}"/> helper object to use to read or remove the extended data.
		/// </summary>
		public IReadAndRemoveNamedValues<object> ExtendedData
		{
			// Passed by value, so reading or removing can never replace the stored dictionary.
			get { return OptimizedDictionary<object>.GetToReadAndRemoveNamedValues( m_extendedData ); }
		}

		private LockState m_currentState;
		private bool m_isTemporary;
		private bool m_holdsLock;
		private ICollection<string> m_owners;
		private OptimizedDictionary<object> m_extendedData;
	}

	/// <summary>
	/// Makes it easy for SecondaryStorageDeclaration realizations to arrange for the k:v pairs represented by <see cref="LockDescriptor"/>
	/// instances to be properly verified whenever <see cref="ECFramework"/> requests that operation.
	/// </summary>
	public class LockDescriptorAccessor : Collections.NamedValueAccessor<LockDescriptor, LockDescriptor>
	{
		// No added behaviour; just providing the expected type bindings.
	}
}
