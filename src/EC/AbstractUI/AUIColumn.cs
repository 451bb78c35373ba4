using System.Diagnostics;

using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.Serialization;

namespace RENRALIO.EC.AbstractUI
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Defines an abstract base class encapsulating basic model information of a column in a tabular 
    /// view. For more information please check the respective sub-classes <see cref="AUIHtmlColumn"/>,
    /// <see cref="AUIRdnColumn"/>,<see cref="AUIDataColumn"/>,<see cref="AUIPropertyColumn"/>.
    /// </summary>
    /// <remarks>
    /// Also defines additional constraints of a "column" in a tabular view.
    /// </remarks>
    [DataContract]
    [SerializeExtendedData]
    public abstract class AUIColumn
    {
        /// <summary>
        /// Backing field for ECColumn Name.
        /// </summary>
        [DataMember]
        private string m_name = string.Empty;    // ensuring Framework to provide a default Name "" (instead of leaving it null) could be helpful:)

        /// <summary>
        /// Backing field for ECColumn Label.
        /// </summary>
        [DataMember]
        private string m_label = string.Empty;    // ensuring Framework to provide a default Label "" (instead of leaving it null) could be helpful:)

        /// <summary>
        /// Defines a default description for the Column.
        /// </summary>
        [DataMember]
        private string m_description = string.Empty;  // ensuring Framework to provide a default Description "" (instead of leaving it null) could be helpful:)

        /// <summary>
        /// Backing field for Icon name for the Column.
        /// </summary>
        [DataMember]
        private string m_icon = null;   // ensuring that Framework doesn't provide a value for Icon (like "") (instead of leaving it null) could be helpful:)

        /// <summary>
        /// Backing flag for ECColumn Visible Flag.
        /// </summary>
        [DataMember]
        private bool m_isVisible = false;

        /// <summary>
        /// Backing flag for ECColumn ReadOnly Flag.
        /// </summary>
        [DataMember]
        private bool m_isReadOnly = false;

        /// <summary>
        /// Backing flag for ECColumn ShowHide Flag.
        /// </summary>
        [DataMember]
        private bool m_allowShowHide = true;

        /// <summary>
        /// Backing flag for Frozen Column Flag.
        /// </summary>
        [DataMember]
        private bool m_frozen = false;

        /// <summary>
        /// Backing field for data Filter ECColumn.
        /// </summary>
        [DataMember]
        private string m_filter = null;

        /// <summary>
        /// Backing flag for Column Size.
        /// </summary>
        [DataMember]
        private int m_size = 100;

        /// <summary>
        /// Gets or Sets whether this column should be sorted.
        /// </summary>
        [DataMember]
        private SortMode m_sortMode = SortMode.None;

        /// <summary>
        /// Backing field for the Type name (for serialization).
        /// </summary>
        [DataMember]
        private string m_typeString = null;

        /// <summary>
        /// Indicates if the display string value of the UI object should be used to sort.
        /// </summary>
        [DataMember]
        private bool m_sortByDisplayString = false;

        /// <summary>
        /// Backing field for Sort Priority ECColumn.
        /// </summary>
        [DataMember]
        private int m_sortPriority = 0;

        /// <summary>
        /// Backing field for ECColumn datatype.
        /// </summary>
        private Type m_type = null;

        /// <summary>
        /// Creates an <see cref="AUIColumn"/> with a default sort mode.
        /// </summary>
        protected AUIColumn()
        {
            // The deserializer does not run this constructor, so field initializers and this
            // assignment only apply to columns created in code.
            this.SortMode = SortMode.None;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="AUIColumn"/>.
        /// </summary>
        /// <param name="name">Column name.</param>
        /// <param name="label">Column label.</param>
        /// <param name="visible">Flag for column visibility.</param>
        /// <param name="readOnly">Flag for whether column is read-only.</param>
        /// <param name="allowShowHide">Flag for whether column can be hidden/unhidden.</param>
        /// <param name="type">Data type for the column.</param>
        protected AUIColumn(string name, string label, bool visible, bool readOnly, bool allowShowHide, Type type) : this()
        {
            // The Type setter is used rather than the field so the serialized type name is kept in
            // step with the type.
            this.Name = name;
            this.Label = label;
            this.Visible = visible;
            this.ReadOnly = readOnly;
            this.AllowShowHide = allowShowHide;
            this.Type = type;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the ECColumn's Name.
        /// </summary>
        /// <value>Name of the column.</value>
        [DataMember]
        public string Name 
        {
            [DebuggerStepThrough]
            get { return this.m_name; }
            [DebuggerStepThrough]
            set { this.m_name = value; }
        }

        /// <summary>
        /// Gets or sets the ECColumn's Label.
        /// </summary>
        /// <value>Label of the column.</value>
        [DataMember]
        public string Label 
        {
            [DebuggerStepThrough]
            get { return this.m_label; }
            [DebuggerStepThrough]
            set { this.m_label = value; }
        }

        /// <summary>
        /// Gets or sets the ECColumn's Description.
        /// </summary>
        /// <value>Description of the column.</value>
        [DataMember]
        public string Description 
        {
            get { return this.m_description; }
            set { this.m_description = value; }
        }

        /// <summary>
        /// Gets or sets the Icon representation of the Column.
        /// </summary>
        /// <value>Icon of the column.</value>
        public string Icon
        {
            [DebuggerStepThrough]
            get { return this.m_icon; }
            [DebuggerStepThrough]
            set { this.m_icon = value; }
        }

        /// <summary>
        /// Gets or sets the ECColumn's Visible flag.
        /// </summary>
        /// <value>
        /// A bool value, 'TRUE' if ECColumn is visible, 'FALSE' if it is not visible.
        /// </value>
        public bool Visible
        {
            [DebuggerStepThrough]
            get { return this.m_isVisible; }
            [DebuggerStepThrough]
            set { this.m_isVisible = value; }
        }

        /// <summary>
        /// Gets or sets the ECColumn readonly flag.
        /// </summary>
        /// <value>
        /// A bool indicating if ECColumn is readonly.
        /// </value>
        public bool ReadOnly
        {
            [DebuggerStepThrough]
            get { return this.m_isReadOnly; }
            [DebuggerStepThrough]
            set { this.m_isReadOnly = value; }
        }

        /// <summary>
        /// Gets or sets the ECColumn allow Show/Hide flag.
        /// </summary>
        /// <value>
        /// A bool value, Showing Column is TRUE , if 'FALSE' a user cannot Hide/Show the Column.
        /// </value>
        public bool AllowShowHide
        {
            [DebuggerStepThrough]
            get { return this.m_allowShowHide; }
            [DebuggerStepThrough]
            set { this.m_allowShowHide = value; }
        }

        /// <summary>
        /// Gets or sets the ECColumn Frozen flag.
        /// </summary>
        /// <value>
        /// A bool representing whether or not a column should be pinned to the front.
        /// </value>
        public bool Frozen
        {
            [DebuggerStepThrough]
            get { return this.m_frozen; }
            [DebuggerStepThrough]
            set { this.m_frozen = value; }
        }

        /// <summary>
        /// Gets or sets the ECColumn's Type.
        /// </summary>
        /// <value>
        /// A System.Type indicating the Column's Type.
        /// </value>
        public Type Type
        {
            get
            {
                // The type is resolved lazily from the stored name, which lets a deserialized
                // column recover its type since the Type field itself is not a data member.
                if (this.m_type == null)
                {
                    if (this.m_typeString != null)
                    {
                        // If the stored name cannot be resolved, Type.GetType returns null, so the
                        // next read tries the lookup again instead of caching a failure.
                        this.m_type = Type.GetType(this.m_typeString);
                    }
                    else
                    {
                        // With no stored name the column defaults to string, so the getter returns
                        // a non-null type whenever no name was stored.
                        this.m_type = typeof(string);
                    }
                }

                return this.m_type;
            }
            set
            {
                // Assigning null clears the stored name as well, so the next read falls back to
                // string rather than to a stale type.
                this.m_type = value;

                if (this.m_type == null)
                {
                    this.m_typeString = null;
                }
                else
                {
                    // A partially qualified name is stored so the type can later be found with
                    // Type.GetType when the column is read back.
                    this.m_typeString = DynamicXmlSerializer.GetPartiallyQualifiedTypeName(this.m_type);
                }
            }
        }

        /// <summary>
        /// Gets or sets the ECColumn's Size.
        /// </summary>
        /// <value>
        /// An integer representing ECColumn's Size.
        /// </value>
        public int Width
        {
            [DebuggerStepThrough]
            get { return this.m_size; }
            [DebuggerStepThrough]
            set { this.m_size = value; }
        }

        /// <summary>
        /// Gets or sets the ECColumn's data Filter.
        /// </summary>
        /// <value>
        /// A string indicating the ECColumn data Filter.
        /// </value>
        public string Filter
        {
            get { return this.m_filter; }
            set { this.m_filter = value; }
        }

        /// <summary>
        /// Gets or sets the data sort status.
        /// </summary>
        /// <value>
        /// Specifies if a column can be sorted, using a particular sort order.
        /// </value>
        public SortMode SortMode
        {
            get { return this.m_sortMode; }
            set { this.m_sortMode = value; }
        }

        /// <summary>
        /// Gets or sets whether the display string should be used as a data key for sorting.
        /// </summary>
        /// <value>
        /// Flag indicating whether the display string of the object should be used to sort.
        /// </value>
        public bool SortByDisplayString
        {
            get { return this.m_sortByDisplayString; }
            set { this.m_sortByDisplayString = value; }
        }

        /// <summary>
        /// Gets or sets the priority ordinal.
        /// </summary>
        /// <value>
        /// Ordinal for ordering sorting columns.  Lowest sorted first.
        /// </value>
        public int SortPriority
        {
            get { return this.m_sortPriority; }
            set { this.m_sortPriority = value; }
        }

        /// <summary>
        /// Method ToString for ECColumn, returns Label.
        /// </summary>
        /// <returns>
        /// A string object value, ECColumn's Label is returned.
        /// </returns>
        public override string ToString()
        {
            // ToString returns the label, which may be null if a null label was assigned.
            return this.Label;
        }
        #endregion
    }
}
