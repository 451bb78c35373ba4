/*
 * Decides whether a class can be selected polymorphically, that is, whether some class that the
 * schema analyzer lists as derived from it carries the Selectable policy assertion. The arguments
 * are checked first. The analyzer then supplies the class descriptor, and the provider is asked
 * for each derived class's policy in turn until one of them reports the assertion.
 */
using System;
using System.Collections.Generic;
using RENRALIO.EC.Plugin;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Exceptions;
using RelatedInstanceDirection=RENRALIO.CCLObj.Instance.RelatedInstanceDirection;
using RENRALIO.EC.Persistence.Query;

namespace RENRALIO.EC.Persistence
{
    public class PolymorphismHelper
    {
        /// <summary>
        /// Returns true at the first derived class whose policy contains a Selectable value.
        /// Returns false when none does, including when the descriptor lists no derived classes.
        /// extendedParameters is not checked and is passed straight to the provider.
        /// </summary>
        public static bool IsSelectablePolymorphically(ICCLan ccLan, 
                                                       CCFWorkAnalyzer schemaAnalyzer, 
                                                       ECProvider<PersistenceServicePolicy> ecProvider,
                                                       RENRALIO.ECSystem.Repository.RepositoryConnection repositoryConnection,
                                                       RENRALIO.Collections.IExtendedParameters extendedParameters) 
        {
            if (null == ccLan)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("ccLan"));
            }

            if (null == schemaAnalyzer)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("schemaAnalyzer"));
            }

            if (null == ecProvider)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("ecProvider"));
            }

            if (null == repositoryConnection)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("repositoryConnection"));
            }

            // Any failure of the analyzer lookup is rewrapped as PolymorphismHelperException with
            // the original as inner exception, so an unknown class always surfaces as this one
            // exception type.
            CCFWorkAnalyzer.CCLanDescriptor descriptor = null;
            try
            {
                descriptor = schemaAnalyzer.GetClassDescriptor(ccLan);
            }
            catch (Exception e)
            {
                throw ThrowingPolicy.Apply(new PolymorphismHelperException("Given CCFWorkAnalyzer doesn't contain information about provided CCLan", e));
            }

            // The policy object and the one-element assertion list are built once, before the
            // loop. Only the Selectable assertion is requested, and the same policy instance is
            // handed to the provider and then queried on every iteration.
            PersistenceServicePolicy policy = new PersistenceServicePolicy();
            IList<string> assertionNames = new string[] { PersistenceServicePolicy.PolicyAssertionNames.Selectable };
            foreach (ICCLan derivedCCLan in descriptor.GetDerivedClasses()) 
            {
                ecProvider.GetClassPolicy(policy, repositoryConnection, derivedCCLan, assertionNames, extendedParameters);
                if (policy.ContainsAssertionValue(PersistenceServicePolicy.PolicyAssertionNames.Selectable)) 
                {
                    return true;
                }
            }
            return false;
        }
    }
}
