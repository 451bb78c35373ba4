// Part of the stand-in repository plug-in: property values read and copied by access string.
using System.Collections;
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace StandInRepository
{
    /// <summary>
    /// Reads the primitive values of an instance by access string ("Prop", "Struct.Prop",
    /// "Array[2]") and copies values between instances of the same or related classes.
    /// </summary>
    internal static class InstanceValues
    {
        /// <summary>
        /// Returns the allocated primitive values of the instance, those inside struct and array
        /// values included.
        /// </summary>
        internal static List<IECPropertyValue> GetPrimitiveValues(ICCLInstance instance)
        {
            List<IECPropertyValue> values = new List<IECPropertyValue>();
            foreach (IECPropertyValue value in instance)
            {
                AddPrimitiveValues(instance, value, values);
            }
            return values;
        }

        private static void AddPrimitiveValues(ICCLInstance instance, IECPropertyValue value, List<IECPropertyValue> values)
        {
            if (value.IsArray)
            {
                IECArrayValue array = (IECArrayValue)value;
                for (int i = 0; i < array.Count; i++)
                {
                    AddPrimitiveValues(instance, array[i], values);
                }
            }
            else if (value.IsStruct)
            {
                IEnumerator members = ((ICCLan)value.Type).GetEnumerator(true);
                while (members.MoveNext())
                {
                    IECPropertyValue member = instance.GetPropertyValue(value.AccessString + "." + ((IECProperty)members.Current).Name);
                    if (member != null)
                    {
                        AddPrimitiveValues(instance, member, values);
                    }
                }
            }
            else
            {
                values.Add(value);
            }
        }

        /// <summary>
        /// Sets the value at the access string of the instance from its string form, null when
        /// the string is null. Gives false, leaving the instance as it is, when the class of the
        /// instance has no such property.
        /// </summary>
        internal static bool SetValue(ICCLInstance instance, string accessString, string stringValue)
        {
            IECPropertyValue value = instance.FindPropertyValue(accessString, true, false, false);
            if (value == null)
            {
                return false;
            }
            if (stringValue == null)
            {
                value.SetToNull();
            }
            else
            {
                value.StringValue = stringValue;
            }
            return true;
        }

        /// <summary>
        /// Returns a copy of the instance with its class, id and primitive values, which its holder
        /// may change without changing the instance.
        /// </summary>
        internal static ICCLInstance Copy(ICCLInstance instance)
        {
            ICCLInstance copy = instance.ClassDefinition.CreateInstance();
            copy.InstanceId = instance.InstanceId;
            CopyAll(instance, copy);
            return copy;
        }

        /// <summary>
        /// Copies every primitive value of the source to the target, where the target's class has
        /// the property.
        /// </summary>
        internal static void CopyAll(ICCLInstance source, ICCLInstance target)
        {
            foreach (IECPropertyValue value in GetPrimitiveValues(source))
            {
                SetValue(target, value.AccessString, value.IsNull ? null : value.StringValue);
            }
        }

        /// <summary>
        /// Copies the primitive values of the named properties of the source to the target.
        /// </summary>
        internal static void CopyProperties(ICCLInstance source, ICCLInstance target, IEnumerable<string> propertyNames)
        {
            List<string> names = new List<string>(propertyNames);
            foreach (IECPropertyValue value in GetPrimitiveValues(source))
            {
                if (names.Contains(GetPropertyName(value.AccessString)))
                {
                    SetValue(target, value.AccessString, value.IsNull ? null : value.StringValue);
                }
            }
        }

        /// <summary>
        /// Removes every value the instance holds.
        /// </summary>
        internal static void Clear(ICCLInstance instance)
        {
            foreach (IECPropertyValue value in new List<IECPropertyValue>(instance))
            {
                instance.RemoveValue(value);
            }
        }

        /// <summary>
        /// Returns the name of the property an access string starts with.
        /// </summary>
        internal static string GetPropertyName(string accessString)
        {
            int end = accessString.IndexOfAny(new char[] { '.', '[' });
            return end < 0 ? accessString : accessString.Substring(0, end);
        }
    }
}
