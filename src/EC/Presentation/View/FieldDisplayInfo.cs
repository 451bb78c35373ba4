using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Collections;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.UI;
using RENRALIO.GeometryNET.Common;
using RENRALIO.CCLObj.Standards;
using RENRALIO.Exceptions;
using RENRALIO.EC.AbstractUI;


namespace RENRALIO.EC.Presentation.View
{
    /// <summary>
    /// A collection of meta-information about how a field should be displayed to the user.
    /// </summary>
    [DataContract]
    [DebuggerDisplay("FieldDisplayInfo: {Name} ({Label})")]
	public class FieldDisplayInfo : AUIColumn
	{
        /// <summary>The default value specified for the result type</summary>
        public static readonly string DEFAULT_VALUE = "DefaultValue";

        /// <summary>The syntax of the PropertyAccessor</summary>
        [DataMember]
        private string m_propertyAccessorSyntax;

        /// <summary>The physical accessor into the ECInstance</summary>
        [DataMember]
		private string m_propertyAccessor;

        /// <summary>Whether this field is a property that is a relationship modifier</summary>
        [DataMember]
        private bool m_isRelationshipModifier;

        /// <summary>
        /// Keyed per-field attributes. The image marker and relationship pick-list instances are
        /// stored here.
        /// </summary>
        [DataMember]
        private Hashtable m_customAttributes;

        /// <summary>
        /// Maps a class name to that class's sub-field for the same column, so one column can serve
        /// several classes.
        /// </summary>
        [DataMember]
        private Hashtable m_fieldDisplayInfos;

        [DataMember]
        private ECAlign m_align;

        /// <summary>
        /// Cached result of the syntax check. It is not a data member, so it is recomputed after
        /// deserialization, and it is reset whenever the syntax changes.
        /// </summary>
        private bool? m_isECExpressionPropertyAccessor = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldDisplayInfo"/> class.
        /// </summary>
        public FieldDisplayInfo()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldDisplayInfo"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="label">The label.</param>
        /// <param name="visible">if set to <c>true</c> [visible].</param>
        /// <param name="readOnly">if set to <c>true</c> [read only].</param>
        /// <param name="propAccessor">The prop accessor.</param>
        /// <param name="propAccessorSyntax">The prop accessor syntax.</param>
        /// <param name="type">The type.</param>
        public FieldDisplayInfo(string name, string label, bool visible, bool readOnly, string propAccessor, string propAccessorSyntax, Type type) 
            : this(name, label, visible, true, readOnly, propAccessor, propAccessorSyntax, type)
        {}

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldDisplayInfo"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="label">The label.</param>
        /// <param name="visible">if set to <c>true</c> is visible.</param>
        /// <param name="allowShowHide">if set to <c>true</c> [allow show hide].</param>
        /// <param name="readOnly">if set to <c>true</c> is read only.</param>
        /// <param name="propAccessor">The propert accessor.</param>
        /// <param name="propAccessorSyntax">The propert accessor syntax.</param>
        /// <param name="type">The type.</param>
        public FieldDisplayInfo(string name, string label, bool visible, bool allowShowHide, bool readOnly, string propAccessor, string propAccessorSyntax, Type type)
            : base(name, label, visible, readOnly, allowShowHide, type)
        {
            m_propertyAccessor = propAccessor;
            m_propertyAccessorSyntax = propAccessorSyntax;
        }
      
        /// <summary>
        /// Initializes a new instance of the <see cref="FieldDisplayInfo"/> class.
        /// </summary>
        /// <param name="property">The property.</param>
        public FieldDisplayInfo(IECProperty property) : this(property, null, null, null)
        {}

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldDisplayInfo"/> class.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="name">The name.</param>
        /// <param name="label">The label.</param>
        /// <param name="propertyAccessor">The property accessor.</param>
        public FieldDisplayInfo(IECProperty property, string name, string label, string propertyAccessor)
        {
            if (name != null)
            {
                this.Name = name;
            }
            else
            {
                this.Name = property.Name;
            }
            if (label != null)
            {
                this.Label = label;
            }
            else
            {
                this.Label = property.DisplayLabel;
            }
            if (propertyAccessor != null)
            {
                m_propertyAccessor = propertyAccessor;
            }
            else
            {
                m_propertyAccessor = property.Name;
            }

            // Columns that the property pane hides are made invisible, and the user cannot show
            // them.
            Visible = AllowShowHide = !ECPropertyPane.IsHidden(property);
            ReadOnly = property.IsReadOnly;

            // By default, everything should be using ec expressions for the accessors
            m_propertyAccessorSyntax = PresentationConstants.ACCESSORSYNTAX_ECEXPRESSION;

            Type = ConvertECTypeToCLRType(property.Type);
            // Properties with a standard-values list or an extended type are sorted by their
            // display string instead of the raw value.
            if (property.GetCustomAttributes("EditorCustomAttributes", StandardValuesClassHelper.STANDARDVALUEDATA_ATTRIBUTE_NAME) != null ||
                property.GetCustomAttributes("EditorCustomAttributes", "ExtendType") != null)
            {
                SortByDisplayString = true;
            }
        }

        /// <summary>
        /// Returns null when the type cannot be shown, such as geometry or an array of geometry.
        /// The caller assigns that null to Type.
        /// </summary>
        private Type ConvertECTypeToCLRType(IECType ecType)
        {
            if (ecType is IECPrimitiveType)
            {
                IECPrimitiveType primitiveType = ecType as IECPrimitiveType;
                // Geometry values are logged and asserted as errors, and the method then falls
                // through to return null.
                if (typeof(IGeometry).IsAssignableFrom(primitiveType.NativeCLRType))
                {
                    // unsupported - can't display as a field
                    string msg = "IECType \"" + ecType.Name + "\" is an IGeometry type, which cannot be displayed as a field.";
                    ECSystem.Logging.LoggerManager.LogErrorAndAssert(Logger.Instance, msg);
                }
                else
                {
                    return primitiveType.NativeCLRType;
                }
            }
            else if (ecType is ICCLan)
            {
                //Check ICCLan before IECArrayType since IECArrayType is a subclass of ICCLan
                return typeof(ICCLan);
            }
            else if (ecType is IECArrayType)
            {
                IECType elementType = (ecType as IECArrayType).ElementType;
                // Converts the element type recursively. Nested arrays become nested CLR array
                // types, and an unconvertible element makes the whole array null.
                Type clrElementType = ConvertECTypeToCLRType(elementType);
                if (clrElementType != null)
                {
                    return clrElementType.MakeArrayType();
                }
            }

            return null;
        }

        /// <summary>
        /// The physical accessor into the ECInstance.
        /// </summary>
        public string PropertyAccessor
        {
            [DebuggerStepThrough]
            get { return m_propertyAccessor; }
            [DebuggerStepThrough]
            set { m_propertyAccessor = value; }
        }

        /// <summary>
        /// The syntax that the value of <see cref="PropertyAccessor"/> uses.
        /// </summary>
        public string PropertyAccessorSyntax
        {
            [DebuggerStepThrough]
            get { return m_propertyAccessorSyntax; }
            [DebuggerStepThrough]
            set 
            { 
                m_propertyAccessorSyntax = value;    
                // Clears the cached ECExpression flag so the next read evaluates the new syntax.
                m_isECExpressionPropertyAccessor = null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the PropertyAccessor is an ECExpression
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is ec expression property accessor; otherwise, <c>false</c>.
        /// </value>
        public bool IsECExpressionPropertyAccessor
        {
            [DebuggerStepThrough]
            get 
            {
                if (m_isECExpressionPropertyAccessor.HasValue)
                {
                    return m_isECExpressionPropertyAccessor.Value;
                }
                m_isECExpressionPropertyAccessor = (PropertyAccessorSyntax == PresentationConstants.ACCESSORSYNTAX_ECEXPRESSION);
                return m_isECExpressionPropertyAccessor.Value;
            }
            
        }

        /// <summary>
        /// Gets or sets the align.
        /// </summary>
        /// <value>The align.</value>
        public ECAlign Align
        {
            [DebuggerStepThrough]
            get { return m_align; }
            [DebuggerStepThrough]
            set { m_align = value; }
        }

        /// <summary>
        /// Gets or sets whether this field is a relationship modifier.
        /// </summary>
        public bool RelationshipModifier
        {
            get
            {
                return m_isRelationshipModifier;
            }
            set
            {
                m_isRelationshipModifier = value;
            }
        }

        /// <summary>
        /// A list of all the custom attributes for this field specific to a class.
        /// </summary>
        public Hashtable CustomAttributes
        {
            get
            {
                if (m_customAttributes == null)
                {
                    m_customAttributes = new Hashtable();
                }

                return m_customAttributes;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this field has custom attributes.
        /// </summary>
        public bool HasCustomAttributes
        {
            get
            {
                return ((m_customAttributes != null) && (m_customAttributes.Count > 0)) ? true : false;
            }
        }

        /// <summary>
        /// Gets the field display infos.
        /// </summary>
        /// <value>The field display infos.</value>
        public Hashtable FieldDisplayInfoTable
        {
            get
            {
                if (m_fieldDisplayInfos == null)
                {
                    m_fieldDisplayInfos = new Hashtable();
                }

                return m_fieldDisplayInfos;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has field display info table.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance has field display info table; otherwise, <c>false</c>.
        /// </value>
        public bool HasFieldDisplayInfoTable
        {
            get
            {
                return ((m_fieldDisplayInfos != null) && (m_fieldDisplayInfos.Count > 0)) ? true : false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is instance label field.
        /// </summary>
        public bool IsInstanceLabelField
        {
            get
            {
                // Identified only by its accessor text, so any field whose accessor is
                // "InstanceLabel" counts and is removed by RemoveInstanceLabelFields.
                return (PropertyAccessor == "InstanceLabel");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is an image field.
        /// </summary>
        public bool IsImageField
        {
            get
            {
                // Reading CustomAttributes creates the table when it is missing, so this check
                // allocates an empty Hashtable.
                return CustomAttributes.Contains(PresentationConstants.FIELDATTRIBUTE_IMAGEMONIKER);
            }
        }

        /// <summary>
        /// Gets whether this field is a "Custom" field.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is custom field; otherwise, <c>false</c>.
        /// </value>
        public bool IsCustomField
        {
            get
            {
                return PropertyAccessor == "CustomValueField";
            }
        }

        /// <summary>
        /// Creates an instance label field
        /// </summary>
        public static FieldDisplayInfo CreateInstanceLabelField()
        {
            FieldDisplayInfo field = new FieldDisplayInfo();
            field.Name = "InstanceLabel";
            field.PropertyAccessor = field.Name;
            field.Label = Resources.LocalizedStrings.GetString(PresentationConstants.LSID_FIELDLABEL_INSTANCELABEL);
            field.Visible = true;
            field.ReadOnly = true;
            return field; 
        }

        /// <summary>
        /// Creates the image field.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        public static FieldDisplayInfo CreateImageField(string fieldName)
        {
            // An image field created this way has an empty accessor.
            return CreateImageFieldByPropertyAccessor(fieldName, String.Empty);
        }

        /// <summary>
        /// Creates the image field by property accessor.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="propertyAccessor">The property accessor.</param>
        public static FieldDisplayInfo CreateImageFieldByPropertyAccessor(string fieldName, string propertyAccessor)
        {
            FieldDisplayInfo field = new FieldDisplayInfo();
            field.Name = fieldName;
            field.Label = fieldName;
            field.CustomAttributes[PresentationConstants.FIELDATTRIBUTE_IMAGEMONIKER] = "true";
            field.PropertyAccessor = propertyAccessor;
            field.Visible = true;
            field.ReadOnly = true;
            field.PropertyAccessorSyntax = PresentationConstants.ACCESSORSYNTAX_ECEXPRESSION;
            return field;
        }

        /// <summary>
        /// Creates a custom field.
        /// </summary>
        /// <param name="name">The name of the field.</param>
        /// <param name="label">The label of the field.</param>
        /// <param name="valueGetCallback">The callback that supplies the value of the field.</param>
        public static FieldDisplayInfo CreateCustomField(string name, string label, Func<FieldDisplayInfo, ICCLInstance, string> valueGetCallback)
        {
            FieldDisplayInfo field = new FieldDisplayInfo();
            field.Name = name;
            field.PropertyAccessor = "CustomValueField";
            field.Label = label;
            field.Visible = true;
            field.ReadOnly = true;

            // The callbacks live in a static table keyed by field name and shared by all
            // instances. Creating a second custom field with the same name replaces the callback
            // for both.
            if (m_customValueGetCallbacks == null)
            {
                m_customValueGetCallbacks = new Dictionary<String, Func<FieldDisplayInfo, ICCLInstance, string>>();
            }

            // The callback is not serialized with the field. A deserialized custom field finds its
            // callback only if one was registered in this process under the same name.
            m_customValueGetCallbacks[name] = valueGetCallback;

            return field;
        }

        /// <summary>
        /// Gets the value of this custom field for the given instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        public string GetCustomFieldValue(ICCLInstance instance)
        {
            Func<FieldDisplayInfo, ICCLInstance, string> getValueMethod;
            if ((m_customValueGetCallbacks != null) && 
                (m_customValueGetCallbacks.TryGetValue(Name, out getValueMethod)) && 
                getValueMethod != null)
            {
                // Returns null when nothing is registered for this field name, or when the
                // registered callback is null.
                return getValueMethod(this, instance);
            }

            return null;
        }

        private static Dictionary<String, Func<FieldDisplayInfo, ICCLInstance, String>> m_customValueGetCallbacks;
    }
}
