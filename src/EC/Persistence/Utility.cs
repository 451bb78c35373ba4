using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.ECSystem;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Builds typed keys that are always tagged with the CCLObj type system name.
    /// </summary>
    public class Utility
    {
        // type systems supported by EC
        public static readonly string TYPESYSTEM_CCLOBJ = "CCLObj";

        /// <summary>
        /// Creates a typed key for an <code>ICCLInstance</code>
        /// </summary>
        /// <param name="schemaName">The schema name of the instance</param>
        /// <param name="className">The class name of the instance</param>
        /// <param name="instanceId">The instance ID of the instance</param>
        public static ECTypedKey CreateCCLObjKey(string schemaName, string className, string instanceId)
        {
            return new ECTypedKey(Utility.TYPESYSTEM_CCLOBJ, schemaName, className, instanceId);   
        }

        /// <summary>
        /// Creates a typed key for an <code>ICCLInstance</code>
        /// </summary>
        /// <param name="className">The class name of the instance</param>
        /// <param name="instanceId">The instance ID of the instance</param>
        public static ECTypedKey CreateCCLObjKey(string className, string instanceId)
        {
            // This overload omits the schema name, so keys built here may not compare equal to
            // keys built with a schema name for the same instance.
            return new ECTypedKey(Utility.TYPESYSTEM_CCLOBJ, className, instanceId);
        }

        /// <summary>
        /// Creates a typed key for an <code>ICCLInstance</code>
        /// </summary>
        /// <param name="ecInstance">The ICCLInstance; the schema name, class name and instance ID
        /// are derived from it</param>
        public static ECTypedKey CreateCCLObjKey(ICCLInstance ecInstance)
        {
            // The class definition and its schema must implement IECNamed, otherwise the cast
            // throws InvalidCastException.
            return new ECTypedKey(Utility.TYPESYSTEM_CCLOBJ, ((IECNamed) ecInstance.ClassDefinition.Schema).Name,
                                  ((IECNamed) ecInstance.ClassDefinition).Name, ecInstance.InstanceId);
        }

    }
}
