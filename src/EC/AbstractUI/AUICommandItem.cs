using System;

using RENRALIO.CCLObj;
using RENRALIO.Collections;
using RENRALIO.ECSystem;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Class to represent menu and toolbar elements (commands) in the Classification with reference to the command id,
    /// arguments and display information (as strings). This class also has the ability to represent hierarchical menu/toolbar
    /// structures. This class is generic and does not specify anything about the UI *how* to use the menu and toolbar elements.   
    /// </summary>
    /// <remarks>
    /// The main intention (as it is used now) about this class is in application menu and
    /// toolbar generation. This can then be reused by extensions and other API clients to control these methods and/or save
    /// them for use at another time.
    /// <para>
    /// Note how this class is decoupled from the extension mechanism for the general purpose of this class.
    /// </para>
    /// </remarks>
    public class AUICommandItem : IPriority
    {  /// <summary>
        /// List to hold the nested (child) AUICommandItems.
        /// </summary>
        private AUICommandItemList m_items;

        /// <summary>
        /// Backing field for the separator flag.
        /// </summary>
        private bool m_isSeparator;

        /// <summary>
        /// Status of the Enabled flag for this repository command.
        /// </summary>
        private bool m_enabled;

        /// <summary>
        /// Status of the Checked flag.
        /// </summary>
        private bool m_checked;

        /// <summary>
        /// Status flag indicating whether the command is visible.
        /// </summary>
        private bool m_visible;

        /// <summary>
        /// The name of the imageID with which to associate for toolbar/image usage.
        /// </summary>
        private string m_imageID;

        /// <summary>
        /// The label of the menu command.
        /// </summary>
        private string m_label;

        /// <summary>
        /// The Tool tip to appear for the button.
        /// </summary>
        private string m_description;

        /// <summary>
        /// The name of the commandId referring to the command being represented.
        /// </summary>
        private string m_commandId;

        /// <summary>
        /// e.g. the cut command, which will require the field label information in the
        /// extended parameters object. <see cref="RENRALIO.Collections.IExtendedParameters"/>.
        /// </summary>
        private IExtendedParameters m_commandArgs;
        
        /// <summary>
        /// The display style of the menu, menuitem, toolbar and toolbar button.
        /// </summary>
        private Int32 m_displayStyle;
        
        /// <summary>
        /// type of menuItem (Normal by default).
        /// </summary>
        private Int32 m_type;

        /// <summary>
        /// Initializes a new instance of the <see cref="RENRALIO.EC.AbstractUI.AUICommandItem"/> class.
        /// </summary>
        /// <param name="commandId">The backing commandId for the field command being represented by this AUICommandItem.</param>
        /// <param name="commandArgs">The extended parameters indicating additional information required to execute the commandId.</param>
        /// <param name="label">The label of the AUICommandItem which indicates displayable information.</param>
        /// <param name="description">The backing field for description of the command, used as text for ToolTips also.</param>
        /// <param name="imageID">The backing field for the image resource for the command.</param>
        /// <param name="isSeparator">Flag indicating whether this is a separator.</param>
        /// <param name="enabled">Flag indicating the enabled state of the command.</param>
        /// <param name="visible">Flag indicating the visible state of the command.</param>
        public AUICommandItem(string commandId, IExtendedParameters commandArgs, string label, string description, string imageID,
            bool isSeparator, bool enabled, bool visible)
        {
            // Fields are assigned directly rather than through the properties, so construction
            // never raises Updated.
            this.m_isSeparator = isSeparator;
            this.m_enabled = enabled;
            this.m_visible = visible;
            this.m_commandId = commandId;
            this.m_commandArgs = commandArgs;
            this.m_label = label;
            this.m_description = description;
            this.m_imageID = imageID;
            // Every item starts at priority zero; callers set a different priority after
            // construction.
            this.Priority = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AUICommandItem"/> class with empty extended parameters.
        /// </summary>
        /// <param name="commandId">The backing commandId for the field command being represented by this AUICommandItem.</param>
        /// <param name="label">The label of the AUICommandItem which indicates displayable information.</param>
        /// <param name="description">The backing field for description of the command, used as text for ToolTips also.</param>
        /// <param name="imageID">The backing field for the image resource for the command.</param>
        /// <param name="isSeparator">Flag indicating whether this is a separator.</param>
        /// <param name="enabled">Flag indicating the enabled state of the command.</param>
        /// <param name="visible">Flag indicating the visible state of the command.</param>
        public AUICommandItem(string commandId, string label, string description, string imageID, bool isSeparator, bool enabled, bool visible)
            : this(commandId, null, label, description, imageID, isSeparator, enabled, visible)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RENRALIO.EC.AbstractUI.AUICommandItem"/> class.
        /// </summary>
        /// <param name="commandId">The backing commandId for the field command being represented by this AUICommandItem.</param>
        /// <param name="label">The label of the AUICommandItem which indicates displayable information.</param>
        /// <param name="description">The backing field for description of the command, used as text for ToolTips also.</param>
        public AUICommandItem(string commandId, string label, string description)
            : this(commandId, label, description, "", false, true, true)
        {
        }

        /// <summary>
        /// Gets or sets priority.
        /// </summary>
        public virtual int Priority { get; set; }

        /// <summary>
        /// Gets a list containing the nested (child) AUICommandItems.
        /// </summary>
        public AUICommandItemList Items
        {
            get
            {
                // The child list is created on first access, so reading Items on a leaf item
                // allocates an empty list.
                if (this.m_items == null)
                {
                    this.m_items = new AUICommandItemList();
                }
                return this.m_items;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the AUICommandItem is a separator.
        /// </summary>
        public bool IsSeparator
        {
            get
            {
                return this.m_isSeparator;
            }
            set
            {
                this.m_isSeparator = value;
            }
        }

        /// <summary>
        /// Gets or sets the Enabled state of this AUICommandItem.
        /// </summary>
        /// <value>
        /// A flag indicating whether this command is enabled.
        /// </value>
        public bool Enabled
        {
            get
            {
                return this.m_enabled;
            }
            set
            {
                this.m_enabled = value;
                // Each state change raises Updated even when the value is unchanged, so listeners
                // must tolerate repeated notifications.
                this.RaiseUpdated();
            }
        }

        /// <summary>
        /// Gets or sets the Checked state of this AUICommandItem.
        /// </summary>
        /// <value>
        /// A flag indicating whether this command is checked.
        /// </value>
        public bool Checked
        {
            get
            {
                return m_checked;
            }
            set
            {
                this.m_checked = value;
                this.RaiseUpdated();
            }
        }

        /// <summary>
        /// Gets or sets the Visible state of this AUICommandItem.
        /// </summary>
        /// <value>
        /// A flag indicating whether this command is visible.
        /// </value>
        public bool Visible
        {
            get
            {
                return this.m_visible;
            }
            set
            {
                this.m_visible = value;
                this.RaiseUpdated();
            }
        }

        /// <summary>
        /// Gets or sets the commandId associated with this command.
        /// </summary>
        public string CommandId
        {
            get
            {
                return this.m_commandId;
            }
            set
            {
                // Unlike the display properties, changing the command id raises no Updated event,
                // so listeners are not told about it.
                this.m_commandId = value;
            }
        }

        /// <summary>
        /// Gets or sets the extended parameters needed by the command for execution.
        /// </summary>
        public IExtendedParameters CommandArgs
        {
            get
            {
                return this.m_commandArgs;
            }
            set
            {
                // Changing the command arguments raises no Updated event either.
                this.m_commandArgs = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string Label
        {
            get
            {
                return this.m_label;
            }
            set
            {
                this.m_label = value;
                this.RaiseUpdated();
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get
            {
                return this.m_description;
            }
            set
            {
                this.m_description = value;
                this.RaiseUpdated();
            }
        }

        /// <summary>
        /// Gets or sets the image ID.
        /// </summary>
        public string ImageID
        {
            get
            {
                return this.m_imageID;
            }
            set
            {
                this.m_imageID = value;
                this.RaiseUpdated();
            }
        }

        /// <summary>
        /// Gets or sets the DisplayStyle of commandItem
        /// <para>
        /// This field display style can be controller by setting "DisplayStyle" key
        /// under the extended parameter object<see cref="RENRALIO.Collections.IExtendedParameters"/> while posting the
        /// menuCommand using the v API resources /mainForm/mainMenu or /mainForm/contextMenu or /mainForm/toolBar.
        /// </para>
        /// </summary>
        public Int32 DisplayStyle
        {
            get
            {
                return m_displayStyle;
            }
            set
            {
                m_displayStyle = value;
                RaiseUpdated();
            }
        }

        /// <summary>
        /// Gets or sets the DisplayType of commandItem
        /// In case comboBox on menu item takes the MenuComboBoxItemType.DropDownList or
        /// MenuComboBoxItemType.DropDown based on the value of this field.
        /// <para>
        /// This field display type can be controller by setting "DisplayType" key
        /// under the extended parameter object<see cref="RENRALIO.Collections.IExtendedParameters"/> while posting the
        /// menuCommand using the v API resources /mainForm/mainMenu or /mainForm/contextMenu or /mainForm/toolBar.
        /// </para>
        /// </summary>
        public Int32 DisplayType
        {
            get
            {
                return m_type;
            }
            set
            {
                m_type = value;
                RaiseUpdated();
            }
        }

        /// <summary>
        /// Delegate for the command item updated event.
        /// </summary>
        /// <param name="item">The command item being updated.</param>
        public delegate void UpdatedEventHandler(AUICommandItem item);

        /// <summary>
        /// Event upon update to the command item.
        /// </summary>
        public event UpdatedEventHandler Updated;

        /// <summary>
        /// Notify all who care that one of the state flags changed.
        /// </summary>
        public void Update()
        {
            // This lets callers raise one notification after changing state that does not notify
            // by itself, such as the command id or arguments.
            this.RaiseUpdated();
        }

        /// <summary>
        /// Helper method for Updated event.
        /// </summary>
        protected void RaiseUpdated()
        {
            // The null check guards against items with no subscribers, since raising an event with
            // no handlers would otherwise throw.
            if (this.Updated != null)
            {
                this.Updated(this);
            }
        }
    }
}
