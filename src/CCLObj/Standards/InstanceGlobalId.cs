using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Standards
{
    /// <summary>
    /// The global id of an instance: the standard "GlobalId" property, which identifies an
    /// instance across repositories, unlike its instance id.
    /// </summary>
    public static class InstanceGlobalId
    {
        private const string GLOBALID_PROPERTY = "GlobalId";

        /// <summary>
        /// Returns the value of the instance's global id property, created when it is not yet
        /// allocated, or null when the class has no global id property.
        /// </summary>
        public static IECPropertyValue GetProperty(ICCLInstance instance)
        {
            if (instance.ClassDefinition[GLOBALID_PROPERTY] == null)
            {
                return null;
            }
            return instance.FindPropertyValue(GLOBALID_PROPERTY, true, false, false);
        }
    }
}
