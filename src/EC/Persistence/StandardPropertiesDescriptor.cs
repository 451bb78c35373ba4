/*
 * Fills a descriptor subclass from a standard-properties custom attribute. Each non-null attribute
 * value names a property of the CCLan, and the value's access string names the CLR property on the
 * descriptor that receives that CCLan property's name. File and folder descriptors locate their
 * attribute and call SetCCLanPropertyNamesInDescriptor. That method pairs values with CCLan
 * properties, checks each pair with ValidateType against the ExpectedType attribute, and rethrows
 * any failure as an exception type matching the descriptor subclass.
 */
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Exceptions;

using System;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using ECCustomAttributeContainer=RENRALIO.CCLObj.Schema.IECCustomAttributeContainer;
using CCLInstance=RENRALIO.CCLObj.Instance.ICCLInstance;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Interprets a standard properties custom attribute to discover the mapping between the 
    /// meta data properties and the actual property names used for persistent storage.
    /// </summary>
    public abstract class StandardPropertiesDescriptor
    {
        /// <summary>
        /// Schema name that the subclasses pass as the first argument to GetCustomAttributes when
        /// looking for their attribute.
        /// </summary>
        protected const string CustomAttributeCCLName = "Quaretro_Standard_CustomAttributes";

        /// <summary>
        /// Stays false until at least one property has been mapped successfully.
        /// </summary>
        private bool m_hasValues;
#region Properties
        public virtual bool HasValues
        {
            get { return m_hasValues; }
            internal set { m_hasValues = value; }
        }
#endregion

#region Internal methods

        /// <summary>
        /// Null attribute values are skipped. Every other value is paired with the CCLan property
        /// named by its string value, and a failed lookup is kept as a null in the pair for the
        /// caller to report.
        /// </summary>
        private static IList<KeyValuePair<IECPropertyValue, IECProperty>> MapStandardPropertiesToCCLanProperties(ICCLan ccLan, CCLInstance standardPropertiesCustomAttribute)
        {
            List<KeyValuePair<IECPropertyValue, IECProperty>> ccLanPropertyValues = new List<KeyValuePair<IECPropertyValue, IECProperty>>();
            foreach (IECPropertyValue ccLanPropertyValue in standardPropertiesCustomAttribute)
            {
                if (!ccLanPropertyValue.IsNull)
                {
                    KeyValuePair<IECPropertyValue, IECProperty> pair = new KeyValuePair<IECPropertyValue, IECProperty>(ccLanPropertyValue, ccLan[ccLanPropertyValue.StringValue]);
                    ccLanPropertyValues.Add(pair);
                }
            }
            return ccLanPropertyValues;
        }

        /// <summary>
        /// Requires the descriptor property to carry ExpectedType, the CCLan property to have a
        /// primitive type, and that type's CLR full name to equal the expected name exactly. Only
        /// the first ExpectedType attribute is used. Example: FileSize expects System.Int64, so a
        /// CCLan property whose primitive type maps to System.Int32 fails as a type mismatch.
        /// </summary>
        private static void ValidateType(PropertyInfo standardClrProperty, IECProperty ccLanProperty)
        {
            ExpectedTypeAttribute[] attributes = (ExpectedTypeAttribute[])standardClrProperty.GetCustomAttributes(typeof(ExpectedTypeAttribute), false);
            if (attributes == null || attributes.Length == 0)
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("All properties defined in StandardPropertiesDescriptors need an ExpectedType custom attribute."));
            }
            
            IECPrimitiveType primType = ccLanProperty.Type as IECPrimitiveType;
            if (null == primType)
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("StandardProperties can only be mapped to ECProperties with primitive types."));
            }
            if (primType.NativeCLRType.FullName != attributes[0].TypeName)
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("StandardProperty and CCLan property type mismatch."));
            }
        }
        #endregion

        /// <summary>
        /// Writes the CCLan property's name, not its value, into the descriptor. For example, a
        /// value whose access string is FileName and whose string is Size sets descriptor.FileName
        /// to the name of ccLan's Size property. Processing stops at the first failing pair, and
        /// properties set before it stay set.
        /// </summary>
        protected static void SetCCLanPropertyNamesInDescriptor(ICCLan ccLan, CCLInstance standardPropertiesCustomAttribute, StandardPropertiesDescriptor descriptor)
        {
            Type type = descriptor.GetType();
            foreach (KeyValuePair<IECPropertyValue, IECProperty> pair in MapStandardPropertiesToCCLanProperties(ccLan, standardPropertiesCustomAttribute))
            {
                
                try
                {
                    IECProperty ccLanProperty = pair.Value;
                    if (null == ccLanProperty)
                    {
                        throw ThrowingPolicy.Apply(new ProgrammerException("Standard Property does not map to any ECProperty on the CCLan."));
                    }
                    PropertyInfo standardClrProperty = type.GetProperty(pair.Key.AccessString);
                    if (null == standardClrProperty)
                    {
                        throw ThrowingPolicy.Apply(new ProgrammerException("Standard Property does not map to any CLR property on the StandardPropertyDescriptor."));
                    }
                    ValidateType(standardClrProperty, ccLanProperty);
                    standardClrProperty.SetValue(descriptor, ccLanProperty.Name, null);
                    // Becomes true on the first successful pair and is never reset. An attribute
                    // whose values are all null leaves it false.
                    descriptor.HasValues = true;
                }
                catch (Exception e)
                {
                    // Every failure in the loop is wrapped here, including the
                    // ProgrammerExceptions above and reflection errors. The message names the
                    // attribute value's string, the class name and the attribute value's type
                    // name.
                    string msg = "The property {0} must exist in class {1} and its type must be {2}";
                    string errorMessage = string.Format(CultureInfo.InvariantCulture,
                                                        msg,
                                                        pair.Key.StringValue,
                                                        ccLan.Name,
                                                        pair.Key.Type.Name);
                    
                    // Folder descriptors are tested first, then file descriptors, and any other
                    // subclass gets StandardPropertyException. The original error stays as the
                    // inner exception in each case.
                    if (descriptor is FolderPropertiesDescriptor)
                    {
                        throw ThrowingPolicy.Apply(new StandardFolderPropertyException(errorMessage, e));
                    }

                    if (descriptor is FilePropertiesDescriptor)
                    {
                        throw ThrowingPolicy.Apply(new StandardFilePropertyException(errorMessage, e));
                    }

                    throw ThrowingPolicy.Apply(new StandardPropertyException(errorMessage, e));
                }
            }
        }
    }

    /// <summary>
    /// A custom attribute for members of a StandardPropertiesDescriptor that
    /// indicates the expected type of the CCLan Property being mapped to this
    /// member.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ExpectedTypeAttribute : Attribute
    {
        /// <summary>
        /// ValidateType compares this against NativeCLRType.FullName, so it must be a full CLR name
        /// such as System.String.
        /// </summary>
        private string m_typeName;
        /// <summary>
        /// The full name of the expected CLR type of the ECPRoperty.
        /// </summary>
        public string TypeName
        {
            get { return m_typeName; }
            internal set { m_typeName = value; }
        }
        /// <summary>
        /// Constructor for the ExpectedTypeAttribute.
        /// </summary>
        /// <param name="typeName">Full name of the CLR Type</param>
        public ExpectedTypeAttribute(string typeName)
        {
            m_typeName = typeName;
        }
    }
}
