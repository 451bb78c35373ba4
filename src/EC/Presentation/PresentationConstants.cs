#pragma warning disable 1591


using RENRALIO.ECSystem.Session;
using RENRALIO.EC.Persistence;

namespace RENRALIO.EC.Presentation
{
    /// <summary>
    /// Mixes const and static readonly members: a const value is copied into each calling assembly
    /// when that assembly compiles, so changing one needs its callers rebuilt, while a static
    /// readonly value is read from this class at run time.
    /// </summary>
    public static class PresentationConstants
    {        
        // Distinct utilities
        public const string CONTEXT_OBJECT_CLASS_INCLUDE = "ObjectClassInclude";
        public const string CONTEXT_OBJECT_CLASS_EXCLUDE = "ObjectClassExclude";
        /// <summary>
        /// PresentationOptions treats the mere presence of this key in an extended parameter
        /// collection as the flag: ShowNonContainerNodes returns true whenever the key exists,
        /// whatever value it holds, and SetShowNonContainerNodes adds it with true or removes it.
        /// </summary>
        public const string CONTEXT_NAVSERVICE_SHOW_NONCONTAINER_NODES = "NonContainerNodesExclude";
        public const string CONTEXT_NAVSERVICE_LIGHT_WEIGHT_NAVNODES = "LightWeightNodes";
        public const string CONTEXT_NAVSERVICE_DEFAULT_LOCATION = "DefaultKeyLocation";
        public const string CONTEXT_DISPLAY_TYPE = "DisplayType";
        public const string CONTEXT_GENERATE_PREVIEW = "GeneratePreview";
        public const string CONTEXT_SUPPORTS_FILES = "SupportsFiles";
        public const string CONTEXT_DISPLAY_ONLY_PROJECTS = "DisplayOnlyProjects";

        //------------------------------------------------------
        //  Display Types for ECViews
        //------------------------------------------------------
        // FlexibleList
        public const string DISPLAY_TYPE_FLEXIBLELIST = "FlexibleList";
        // FlexibleGrid
        public const string DISPLAY_TYPE_FLEXIBLEGRID = "FlexibleGrid";
        // PropertyPane
        public const string DISPLAY_TYPE_PROPERTYPANE = "PropertyPane";
        // Image
        public const string DISPLAY_TYPE_IMAGE = "Image";
        // LargeIcon
        public const string DISPLAY_TYPE_LARGEICON = "LargeIcon";
        // SmallIcon
        public const string DISPLAY_TYPE_SMALLICON = "SmallIcon";
        // Details
        public const string DISPLAY_TYPE_DETAILS = "Details";
        // CustomForm
        public const string DISPLAY_TYPE_CUSTOMFORM = "CustomForm";
        // ComboBox
        public const string DISPLAY_TYPE_COMBOBOX = "ComboBox";
        // Tab
        public const string DISPLAY_TYPE_TABS = "Tabs";
        // VerticalFlow
        public const string DISPLAY_TYPE_VERTICALFLOW = "VerticalFlow";
        // HorizontalFlow
        public const string DISPLAY_TYPE_HORIZONTALFLOW = "HorizontalFlow";
        // WebBrowser
        public const string DISPLAY_TYPE_WEBBROWSER = "WebBrowser";
        // PropertypaneformultipleComposedInstance
        public const string DISPLAY_TYPE_PROPERTYPANE_FOR_COMPOSEDINSTANCES = "Propertypane_For_ComposedInstances";

        // Any
        public const string PREFERRED_DISPLAY_TYPE_ANY = "PreferredDisplayType_Any";
        // VerticalLayout
        public const string PREFERRED_DISPLAY_TYPE_VERTICAL_LAYOUT = "PreferredDisplayType_VerticalLayout";
        // HorizontalLayout
        public const string PREFERRED_DISPLAY_TYPE_HORIZONTAL_LAYOUT = "PreferredDisplayType_HorizontalLayout";

        //------------------------------------------------------
        //  Context Keys
        //------------------------------------------------------
        public const string CONTEXT_DISPLAY_ORDERS = "DisplayOrders";
        public const string CONTEXT_ROOT_PATH = "RootPath";

        //------------------------------------------------------
        //  ECView - For NavNodeView contains the content group that
        //           go with the navigation nodes.
        //------------------------------------------------------
        // NavNodeContentGroup
        public const string CONTENTGROUP_NAVNODES = "RENRALIO.EC.Presentation:NavNodeContentGroup";

        //------------------------------------------------------
        // Default ECFieldDisplayInformation names and Constants
        //------------------------------------------------------
        // Name
        public const string FIELD_NAME = "Name";

        //------------------------------------------------------
        //   Default ECFieldDisplayInformation Constants
        //------------------------------------------------------
        public const string InstanceLabelName = "InstanceLabel";
        /// <summary>
        /// Holds the same string value as InstanceLabelName above, but the two are separate
        /// constants, so either can change without the other.
        /// </summary>
        public const string InstanceLabelAccessor = "InstanceLabel";
        public const string CustomFieldAccessor = "CustomValueField";
        public static readonly string ACCESSORSYNTAX_ECEXPRESSION = "ECExpression";
        /// <summary>
        /// Copies ACCESSORSYNTAX_ECEXPRESSION, so both hold "ECExpression"; static readonly
        /// initializers run in textual order, and if this line moved above that field it would copy
        /// null instead.
        /// </summary>
        public static readonly string ACCESSORSYNTAX_NAMEDECPROPERTY = ACCESSORSYNTAX_ECEXPRESSION;
        /// <summary>
        /// ECViewHelper stores the string "true" under this attribute name in the image field's
        /// CustomAttributes to mark which field carries the image moniker.
        /// </summary>
        public static readonly string FIELDATTRIBUTE_IMAGEMONIKER = "ImageMonierFIeld";
        /// <summary>
        /// ECViewHelper uses this both as the name and as the label of the field whose type is
        /// NavNode.
        /// </summary>
        public const string FIELD_NODE = "NavNode";
        public static readonly string FIELD_FILTERBYSTRING = "FilterByString";
        /// <summary>
        /// Name of the string-typed image field that ECViewHelper builds for navigation nodes.
        /// </summary>
        public const string FIELD_IMAGEMONIKER = "ImageField";

        //------------------------------------------------------
        // Default Monikers and urls
        //------------------------------------------------------
        public const string DEFAULT_CLASS_SMALLIMAGE = "DefaultClassSmall.Icon";
        public const string DEFAULT_CLASS_LARGEIMAGE = "DefaultClassLarge.Icon";

        //------------------------------------------------------
        // Default Monikers and urls
        //------------------------------------------------------
        public static readonly string CLASS_REPOSITORYCONNECTION = typeof(RENRALIO.ECSystem.Repository.RepositoryConnection).Name;


        //------------------------------------------------------
        // Monikers for CCL constructs
        //------------------------------------------------------
        public const string IMAGE_MONIKER_SCHEMA_TYPE = "CCFWorkImage";
        public const string IMAGE_MONIKER_CLASS_TYPE = "CCLanImage";
        public const string IMAGE_MONIKER_RELATIONSHIP_CLASS_TYPE = "CCLRelationshipClassImage";
        public const string IMAGE_MONIKER_INSTANCE_TYPE = "CCLInstanceImage";
        public const string IMAGE_MONIKER_PROPERTY_TYPE = "ECPropertyImage";
        public const string IMAGE_MONIKER_LITERAL_TYPE = "ECLiteralImage";
        public const string IMAGE_MONIKER_REPOSITORY_TYPE = "ECRepositoryImage";
        public const string IMAGE_MONIKER_SEARCH_TYPE = "SearchResultsImage";
        public const string IMAGE_SPECIFICATION_CUST_ATTRIBUTE = "CustomImageSpecification";
        //  --------------------------
        // Field Labels - Standard
        //  --------------------------
        public static readonly string LSID_FIELDLABEL_NAME = "SystemView_Field_Name";
        /// <summary>
        /// Resource ID for the instance label caption; the name caption beside it is the one
        /// ECViewHelper looks up through Resources.LocalizedStrings with the session's UI culture.
        /// </summary>
        public static readonly string LSID_FIELDLABEL_INSTANCELABEL = "SystemView_Field_InstanceLabel";

        //  --------------------------
        // Field Internal Use
        //  --------------------------
        internal static readonly string EXTENDEDDATA_NAVNODE = typeof(RENRALIO.EC.Presentation.Navigation.NavNode).Name;


        public const string RepositoryConnectionService = "RepositoryConnectionService";
        public const string ShowPropertyPaneButtons = "ShowPropertyPaneButtons ";
        public const string ShowECPropertyPane = "ShowECPropertyPane";
        public const string ToolBarProviders = "IECToolBarProviders";
        public const string MultipleRelationshipInstancesAtEachLevel = "MultipleRelationshipInstancesAtEachLevel";
        public const string FieldCategory = "FieldCategory";
        public const string Has3DData = "Has3DData";

    }

    // When any Presentation DLL needs logging capabilities it can use this internal tool to call them.
    internal static class Logger
    {
        /// <summary>
        /// Created once, when the class is first touched, under the logger name
        /// RENRALIO.EC.Presentation.Common; Instance hands back that same object on every call.
        /// </summary>
        private static RENRALIO.Logging.ILogger m_logInstance = RENRALIO.ECSystem.Logging.LoggerManager.CreateLogger("RENRALIO.EC.Presentation.Common");

        internal static RENRALIO.Logging.ILogger Instance
        {
            get { return m_logInstance; }
        }
    }
}
