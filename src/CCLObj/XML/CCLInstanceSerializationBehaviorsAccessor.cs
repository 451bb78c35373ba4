using RENRALIO.Collections;

namespace RENRALIO.CCLObj.XML
{
    /// <summary>
    /// Stores the <see cref="CCLInstanceSerializationBehaviors"/> in extended parameters.
    /// </summary>
    public class CCLInstanceSerializationBehaviorsAccessor : NamedValueAccessor<CCLInstanceSerializationBehaviorsAccessor, CCLInstanceSerializationBehaviors>
    {
        /// <summary>
        /// Stores behaviors with the serialization mode in the parameters.
        /// </summary>
        public static void SetIn(IExtendedParameters parameters, CCLInstanceSerializationMode mode)
        {
            NamedValueAccessor<CCLInstanceSerializationBehaviorsAccessor, CCLInstanceSerializationBehaviors>.SetIn(parameters, new CCLInstanceSerializationBehaviors(mode));
        }
    }
}
