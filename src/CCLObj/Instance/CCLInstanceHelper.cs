using System.Collections.Generic;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Helpers working on instances.
    /// </summary>
    public static class CCLInstanceHelper
    {
        /// <summary>
        /// Copies the instance id and the values at the access strings from one instance to another
        /// instance of the same class. A value that is not allocated in the source is left as it is
        /// in the target.
        /// </summary>
        /// <param name="source">The instance to copy from.</param>
        /// <param name="target">The instance to copy to.</param>
        /// <param name="accessors">The access strings of the values to copy.</param>
        public static void CopyInstanceData(ICCLInstance source, ICCLInstance target, IEnumerable<string> accessors)
        {
            target.InstanceId = source.InstanceId;
            foreach (string accessor in accessors)
            {
                IECPropertyValue value = source.GetPropertyValue(accessor);
                if (value != null)
                {
                    CopyValue(value, target[accessor]);
                }
            }
        }

        /// <summary>
        /// Determines whether two instances are the same repository instance: same schema, class and
        /// instance id. Two nulls are equal.
        /// </summary>
        public static bool AreEqual(ICCLInstance first, ICCLInstance second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            return ReferenceEquals(first, second) || new ECKey(first).Equals(new ECKey(second));
        }

        /// <summary>
        /// Copies a value into another value of the same property: a primitive value as its native
        /// value, a struct value member by member, an array value element by element.
        /// </summary>
        private static void CopyValue(IECPropertyValue source, IECPropertyValue target)
        {
            if (source.IsArray)
            {
                IECArrayValue sourceArray = (IECArrayValue)source;
                IECArrayValue targetArray = (IECArrayValue)target;
                targetArray.Clear();
                for (int i = 0; i < sourceArray.Count; i++)
                {
                    CopyValue(sourceArray[i], targetArray[i]);
                }
            }
            else if (source.IsStruct)
            {
                target.SetToNull();
                foreach (IECPropertyValue member in (IEnumerable<IECPropertyValue>)source)
                {
                    CopyValue(member, ((IECStructValue)target)[member.Property.Name]);
                }
            }
            else if (source.IsNull)
            {
                target.SetToNull();
            }
            else
            {
                target.NativeValue = source.NativeValue;
            }
        }
    }
}
