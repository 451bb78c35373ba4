using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem
{
    /// <summary>
    /// Base class of the policies of the services and their providers: a set of
    /// <see cref="PolicyAssertion"/>s stored by assertion name.
    /// </summary>
    /// <remarks>
    /// The assertions of a policy type are its public properties marked with
    /// <see cref="ECPolicyAssertionAttribute"/>; the name of an assertion is the name of its
    /// property. A policy type keeps these names in the static string fields of its nested class
    /// marked with <see cref="ECPolicyAssertionNamesAttribute"/>; constructing a policy assigns
    /// them. Under <see cref="ECPolicyEnforcement.OptInOnly"/> only supported assertions can be
    /// set, so an assertion that is not supported is simply left out.
    /// </remarks>
    [DataContract]
    public class ECPolicy
    {
        #region Assertion names of the policy types

        /// <summary>
        /// The assertion names of each policy type whose name fields have been assigned.
        /// </summary>
        private static Dictionary<Type, ReadOnlyCollection<string>> s_assertionNames = new Dictionary<Type, ReadOnlyCollection<string>>();

        private static object s_assertionNamesLock = new object();

        /// <summary>
        /// Returns the assertion names of a policy type, assigning the fields of its assertion
        /// names class the first time.
        /// </summary>
        private static ReadOnlyCollection<string> InitializeAssertionNames(Type policyType)
        {
            ReadOnlyCollection<string> names;
            lock (s_assertionNamesLock)
            {
                if (s_assertionNames.TryGetValue(policyType, out names))
                {
                    return names;
                }
            }

            List<string> propertyNames = new List<string>();
            foreach (PropertyInfo property in policyType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.IsDefined(typeof(ECPolicyAssertionAttribute), true))
                {
                    propertyNames.Add(property.Name);
                }
            }
            names = propertyNames.AsReadOnly();

            // Assigning a field runs the static constructor of the names class first, which
            // constructs a policy and so comes back here on the same thread; that inner call
            // assigns the same values. The names are published only after the fields are set.
            for (Type type = policyType; type != typeof(ECPolicy); type = type.BaseType)
            {
                foreach (Type nestedType in type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!nestedType.IsDefined(typeof(ECPolicyAssertionNamesAttribute), false))
                    {
                        continue;
                    }

                    foreach (string name in names)
                    {
                        FieldInfo field = nestedType.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                        if (field != null && field.FieldType == typeof(string))
                        {
                            field.SetValue(null, name);
                        }
                    }
                }
            }

            lock (s_assertionNamesLock)
            {
                s_assertionNames[policyType] = names;
            }
            return names;
        }

        /// <summary>
        /// Gets the names of all policy assertions of a policy type.
        /// </summary>
        /// <typeparam name="T">The policy type.</typeparam>
        /// <returns>The read-only collection of the assertion names.</returns>
        public static ICollection<string> GetAllPolicyAssertionNames<T>() where T : ECPolicy
        {
            return InitializeAssertionNames(typeof(T));
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty policy with <see cref="ECPolicyEnforcement.OptInOnly"/> enforcement.
        /// </summary>
        public ECPolicy()
            : this(ECPolicyEnforcement.OptInOnly)
        {
        }

        /// <summary>
        /// Creates an empty policy.
        /// </summary>
        /// <param name="policyEnforcement">The enforcement applied when assertions are set.</param>
        public ECPolicy(ECPolicyEnforcement policyEnforcement)
        {
            m_policyEnforcement = policyEnforcement;
            InitializeAssertionNames(GetType());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the enforcement applied when assertions are set.
        /// </summary>
        public ECPolicyEnforcement PolicyEnforcement
        {
            get { return m_policyEnforcement; }
            set
            {
                CheckNotReadOnly();
                m_policyEnforcement = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes the policy read-only: any later change throws.
        /// </summary>
        public void SetReadOnly()
        {
            m_readOnly = true;
        }

        /// <summary>
        /// Gets the value of an assertion.
        /// </summary>
        /// <param name="assertionName">The assertion name.</param>
        /// <returns>The value, or null when the policy holds none.</returns>
        public PolicyAssertion GetAssertionValue(string assertionName)
        {
            PolicyAssertion value;
            TryGetAssertionValue(assertionName, out value);
            return value;
        }

        /// <summary>
        /// Sets the value of an assertion; a null value removes it.
        /// </summary>
        /// <param name="assertionName">The assertion name.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="ProgrammerException">The policy is read-only, or it enforces opt-in
        /// and the value is not supported.</exception>
        public void SetAssertionValue(string assertionName, PolicyAssertion value)
        {
            if (assertionName == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("assertionName"));
            }
            CheckNotReadOnly();

            if (value == null)
            {
                m_assertionValues.Remove(assertionName);
                return;
            }

            if (m_policyEnforcement == ECPolicyEnforcement.OptInOnly && !value.Supported)
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("The policy assertion '{0}' can not be set to an unsupported value because the policy only accepts supported assertions.", assertionName));
            }

            m_assertionValues[assertionName] = value;
        }

        /// <summary>
        /// Gets whether the policy holds a value for an assertion.
        /// </summary>
        /// <param name="assertionName">The assertion name.</param>
        public bool ContainsAssertionValue(string assertionName)
        {
            return m_assertionValues.ContainsKey(assertionName);
        }

        /// <summary>
        /// Gets the value of an assertion if the policy holds one.
        /// </summary>
        /// <param name="assertionName">The assertion name.</param>
        /// <param name="value">The value, or null.</param>
        /// <returns>Whether the policy holds a value.</returns>
        public bool TryGetAssertionValue(string assertionName, out PolicyAssertion value)
        {
            return m_assertionValues.TryGetValue(assertionName, out value);
        }

        /// <summary>
        /// Gets whether the policy holds a supported value for an assertion.
        /// </summary>
        /// <param name="assertionName">The assertion name.</param>
        public bool IsAssertionSupported(string assertionName)
        {
            PolicyAssertion value;
            return TryGetAssertionValue(assertionName, out value) && value.Supported;
        }

        private void CheckNotReadOnly()
        {
            if (m_readOnly)
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("The policy of type '{0}' is read-only.", GetType().Name));
            }
        }

        #endregion

        #region Members

        [DataMember]
        private ECPolicyEnforcement m_policyEnforcement;

        [DataMember]
        private Dictionary<string, PolicyAssertion> m_assertionValues = new Dictionary<string, PolicyAssertion>();

        private bool m_readOnly;

        #endregion
    }
}
