/*
 * Typed accessor that stores and reads a PersistenceServicePolicy in connection extended data.
 */
using RENRALIO.Collections;

namespace RENRALIO.EC.Persistence
    {
    internal class PersistenceServicePolicyAccessor : NamedValueAccessor<PersistenceServicePolicyAccessor, PersistenceServicePolicy>
        {

        }
    }
