using System.Runtime.Serialization;

using RENRALIO.ECSystem;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
	{
	/// <summary>
	/// The base policy assertion for resource persistence services.
	/// </summary>
	[DataContract]
	public abstract class ResourcePolicyAssertion : PolicyAssertion
		{
		[DataMember]
		bool m_multipleResourcesPerInstance;

		[DataMember]
		bool m_required;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="supported">Defines whether the policy value should be true or false.</param>
		public ResourcePolicyAssertion (bool supported)
			:
			base (supported)
			{
			}


		/// <summary>
		/// Gets or sets whether the persistent service allows multiple file resources instances per instance.
		/// </summary>
		public virtual bool MultipleResourcesPerInstance
			{
			get
				{
				return m_multipleResourcesPerInstance;
				}

			set
				{
				// Multiple resources per instance can only be allowed when the resource capability
				// is supported; false is always accepted.
				if (!Supported && value)
					throw ThrowingPolicy.Apply (new ProgrammerException ("You can not set ResourcePolicyAssertion.MultipleResourcesPerInstance to true when Supported is false"));

				m_multipleResourcesPerInstance = value;
				}
			}


		/// <summary>
		/// Gets or sets whether the instance must have file resources.  The default value is false.
		/// </summary>
		public bool Required
			{
			get
				{
				return m_required;
				}

			set
				{
				// An instance cannot be required to have resources unless resources are supported
				// at all.
				if (!Supported && value)
					throw ThrowingPolicy.Apply (new ProgrammerException ("You can not set ResourcePolicyAssertion.Required to true when Supported is false"));

				m_required = value;
				}
			}
		}
	}
