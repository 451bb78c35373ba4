using System;
using RENRALIO;
using RENRALIO.ECSystem.Repository;
using RENRALIO.EC.Persistence;
using RENRALIO.Exceptions;
using RENRALIO.Collections;


namespace RENRALIO.CCLObj.Instance
    {
	/// <summary>
	/// A policy-aware key to an instance of a class defined in an Entity Class Schema.
	/// </summary>
	public class PolicyBasedECKey : ECKey
		{

        /// <summary>
        /// Creates an instance of the PolicyBasedECKey class.
        /// </summary>
        public PolicyBasedECKey()
            {
            }

        /// <summary>
        /// Creates an instance of the PolicyBasedECKey class.  The key will behave according to the
        /// policies of the ECRepositoryConnection provided.
        /// </summary>
        /// <param name="connection">The repository connection that will supply the policies</param>
        /// <param name="key">The key to use as seed values</param>
        public PolicyBasedECKey(RepositoryConnection connection, IECKey key)
            :this(connection, key.CCLName, key.ClassName, key.InstanceId)
            {
            }

		/// <summary>
		/// Creates an instance of the ECKey class.
		/// </summary>
        /// <param name="connection">The repository connection that will supply the policies</param>
		/// <param name="schemaName">the name of the EC schema.</param>
		/// <param name="className">the name of the ECClass within the schema.</param>
		/// <param name="instanceId">the id of the instance.</param>
        public PolicyBasedECKey(RepositoryConnection connection, string schemaName, string className, string instanceId)
            : base(schemaName, className, instanceId)
			{
            // Only the connection is stored; whether ids are unique is looked up later, on the
            // first call to Equals or GetHashCode.
            m_connection = connection;
			}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection">The repository connection that will supply the policies</param>
        /// <param name="instance">The instance to use as the identity seed.</param>
        public PolicyBasedECKey(RepositoryConnection connection, ICCLInstance instance)
            : base (instance)
            {
            // With a null connection, UniqueInstanceId becomes false, so this key falls back to
            // the base equality.
            m_connection = connection;
            }

        /// <summary>
        /// Determines whether the other object is a key pointing to the same instance.
        /// </summary>
        /// <param name="obj">the object to compare with the current object.</param>
        /// <returns>a value indicating the match.</returns>
        /// <remarks>Two instance keys are equivalent when they are defined within the same
        /// ECSchema, are instances of the same <see cref="CCLClass"/>, and have the same <see cref="ICCLInstance.InstanceId"/></remarks>
        /// <seealso cref="GetHashCode"/>
        public override bool Equals(object obj)
            {
            // When the service guarantees unique ids, only the id is compared, so keys with
            // different schema or class names but the same id are equal. For example, keys
            // ("S1","A","7") and ("S2","B","7") would be equal.
            if (InstanceId != null && UniqueInstanceId)
                {
                // Any IECKey counts, not only a PolicyBasedECKey, so this comparison can disagree
                // with the other key's own Equals and break symmetry.
                IECKey key = obj as IECKey;
                if (null == key)
                    return false;
                // Throws if the other key's InstanceId is not comparable in the usual way; if the
                // other key's InstanceId is null, the result is false.
                return this.InstanceId.Equals(key.InstanceId);
                }
            else
                return base.Equals (obj);
            }

        /// <summary>
        /// Gets the hashcode for the key.  The hashcode takes into account the <see cref="ECKey.CCLName"/>, the <see cref="ECKey.ClassName"/>,
        /// and the <see cref="ECKey.InstanceId"/>.  This is consistent with the definition of equality defined in this Class.
        /// </summary>
        /// <returns>The hashcode for the ECKey</returns>
        /// <seealso cref="Equals"/>
        public override int GetHashCode()
            {
            // Must use the same condition as Equals, so that keys which compare equal by id alone
            // also hash the same.
            if (InstanceId != null && UniqueInstanceId)
                {
                return InstanceId.GetHashCode();
                }
            else
                return base.GetHashCode();
            }

        #region Private non-events!

        private RepositoryConnection m_connection;
		private bool? m_uniqueInstanceId;

        /// <summary>
        /// Computed once and cached. A policy change on the connection after the first call is not
        /// picked up, so the key's hash stays stable while it is stored in a hash-based collection.
        /// </summary>
        private bool UniqueInstanceId
            {
            get
                {
                if (! m_uniqueInstanceId.HasValue)
                    {
                    if (null != m_connection)
                        {
                        PersistenceServicePolicy policy;
                        // Reuses a policy cached on the connection, so the service is only asked
                        // for it the first time on each connection.
                        if (!PersistenceServicePolicyAccessor.TryGetFrom(m_connection.ExtendedData, out policy))
                            {
                            policy = PersistenceServiceFactory.GetService().GetRepositoryConnectionPolicy(m_connection, null);
					        // Caches the fetched policy on the connection for other keys and
					        // callers.
					        PersistenceServicePolicyAccessor.SetIn(m_connection.ExtendedDataValueSetter, policy);
                            }
                        // Assumes the policy's EnsuresUniqueInstanceIds is not null.
                        m_uniqueInstanceId = policy.EnsuresUniqueInstanceIds.Supported;
                        }
                    else
                        m_uniqueInstanceId = false;
                    }
                return m_uniqueInstanceId.Value;
                }
            }

        #endregion


		}

    }
