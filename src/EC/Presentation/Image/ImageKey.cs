using System;
using System.Collections.Generic;
using System.ServiceModel;
using RENRALIO.ECSystem;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Instance;
using System.Runtime.Serialization;
using System.Drawing;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Standards;

namespace RENRALIO.EC.Presentation.Image
{
    /// <summary>
    /// Provides the type and ID to be used for image lookup against an image service.
    /// Also provides methods for creating moniker strings based on object data.
    /// All Moniker string methods can take additional state settings, added following a plus sign.
    /// </summary>
    /// <remarks>
    /// ImageKey objects are immutable.
    /// </remarks>
    [DataContract]
    public class ImageKey
    {
        #region Private Members
        [DataMember(Name = "Type")]
        private string m_type;

        [DataMember(Name = "ID")]
        private string m_id;

        [DataMember(Name = "Size")]
        private Size m_size;
        /// <summary>
        /// Size is a value type, so each key gets its own copy of this default.
        /// </summary>
        private static Size s_defaultSize = new Size(16, 16);

        private const string IMAGE_CUST_ATTRIBUTE = "ImageSpecification";
        private const string IMAGE_ICON_PROPERTYNAME = "ImageMoniker";

        /// <summary>
        /// Image key param indicating the given state implies expanded
        /// </summary>
        public const string IMAGE_STATE_EXPANDED = "Expanded";

        /// <summary>
        /// Image key param indicating the given state implies collapsed
        /// </summary>
        public const string IMAGE_STATE_COLLAPSED = "Collapsed";

        #endregion

        #region Public Members
        /// <summary>
        /// Constructor that takes parameters for the type and ID of image. Defaults to a 16x16 size.
        /// </summary>
        /// <param name="type">Type of image to search for among image providers</param>
        /// <param name="id">ID of image to retrieve</param>
        public ImageKey(string type, string id)
            : this(type, id, s_defaultSize)
        {
        }
        /// <summary>
        /// Constructor that takes parameters for the type and ID of image.
        /// </summary>
        /// <param name="type">Type of image to search for among image providers</param>
        /// <param name="id">ID of image to retrieve</param>
        /// <param name="size">Size of image to retrieve, defaults to 16x16</param>
        public ImageKey(string type, string id, Size size)
        {
            // Type and ID may never be null through this constructor; empty strings are accepted.
            if (type == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("type"));
            }
            if (id == null)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new ArgumentNullException("id"));
            }

            m_type = type;
            m_id = id;
            m_size = size;
        }

        /// <summary>
        /// Constructor that takes parameters for the type and ID of image. Defaults to a 16x16 size.
        /// </summary>
        public ImageKey(string moniker)
           : this(moniker, s_defaultSize)
        {
        }

        /// <summary>
        /// Constructor that takes a single string as a moniker in the form
        /// of "ImagetypeString://ImageIDString".
        /// </summary>
        /// <param name="moniker"></param>
        public ImageKey(string moniker, Size size)
        {
            // A null moniker or one without "://" leaves Type and ID null and ToString returns
            // null.
            int separatorIndex = 0;

            if (moniker != null)
            {
                separatorIndex = moniker.IndexOf("://", StringComparison.Ordinal);
            }
            // Expecting a colon and slash pair at some point beyond the first character
            if (separatorIndex > 0)
            {
                m_type = moniker.Substring(0, separatorIndex);
                m_id = moniker.Substring(separatorIndex + 3, moniker.Length - separatorIndex - 3);
            }
            m_size = size;
        }

        /// <summary>
        /// Image type - for example, CCFWorkImage
        /// </summary>
        public string Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// Image ID - for example, CCFWorkName
        /// </summary>
        public string ID
        {
            get { return m_id; }
        }

        /// <summary>
        /// Size of the image requested
        /// </summary>
        public Size Size
        {
            get { return m_size; }
        }

        /// <summary>
        /// Returns a moniker composed of Type and ID
        /// </summary>
        public string Moniker
        {
            // May be null when Type or ID is empty.
            get { return ToString(); }
        }

        /// <summary>
        /// Creates a moniker CCFWorkImage://SCHEMA_NAME
        /// </summary>
        /// <param name="schemaName"></param>
        /// <returns></returns>
        internal static string CreateCCFWorkImageMoniker(string schemaName)
        {
            return "CCFWorkImage://" + schemaName;
        }
        /// <summary>
        /// Creates a moniker CCFWorkImage://SCHEMA_NAME, optionally appends +STATE
        /// </summary>
        /// <param name="schemaForMoniker"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        public static string CreateCCFWorkImageMoniker(ICCFWork schemaForMoniker, params string[] states)
        {
            // The attribute is searched first for the exact sorted state set, then "Default"; the
            // schema name is used only if neither matches.
            IList<string> sortedMonikerCombPropertyNames = ImageMonikerUtils.GetSortedSearchableImageMonikerProperties(states);
            string imageMoniker = SearchStateCombinationInCustomAttribute(schemaForMoniker, sortedMonikerCombPropertyNames);
            if (!string.IsNullOrEmpty(imageMoniker))
                return imageMoniker;
            else
                return CreateCCFWorkImageMoniker(schemaForMoniker.Name);
        }

        /// <summary>
        /// Creates a moniker SearchResultsImage://SearchResultsImage
        /// </summary>
        /// <returns></returns>
        public static string CreateSearchResultsImageMoniker()
        {
            return "SearchResultsImage://SearchResultsImage";
        }
        
        /// <summary>
        /// Creates a moniker ECRepositoryImage://PLUGIN_ID, optionally appends +STATE
        /// </summary>
        /// <returns></returns>
        internal static string CreateECRepositoryImageMoniker(string pluginId, params string[] states)
        {
            // States are sorted in place, so the caller's array is reordered.
            return "ECRepositoryImage://" + pluginId + ImageMonikerUtils.GetStatesString(states);
        }
        /// <summary>
        /// Creates a moniker CCLanImage://SCHEMA_NAME:CLASS_NAME, optionally appends +STRING
        /// </summary>
        /// <param name="schemaName"></param>
        /// <param name="className"></param>
        /// <param name="useRelationshipClassType"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        internal static string CreateCCLanImageMoniker(string schemaName, string className,
                                                              bool useRelationshipClassType, params string[] states)
        {
            string imageMoniker = "CCLanImage"; 
            if (useRelationshipClassType)
                imageMoniker = "CCLRelationshipClassImage";

            imageMoniker = imageMoniker + "://" + schemaName + ":" + className;
            if (null != states)
            {
                // Sorting makes the moniker independent of state order, so the same states give
                // one cache key and one file name.
                Array.Sort(states);
                foreach (string state in states)
                {
                    imageMoniker = imageMoniker + "+" + state;
                }
            }

            return imageMoniker;
        }
        /// <summary>
        /// Creates a moniker CCLanImage://SCHEMA_NAME:CLASS_NAME, optionally appends +STRING
        /// </summary>
        /// <param name="schemaName"></param>
        /// <param name="className"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        internal static string CreateCCLanImageMoniker(string schemaName, string className,
                                                              params string[] states)
        {
            return CreateCCLanImageMoniker(schemaName, className, false, states);
        }

        /// <summary>
        /// Creates a moniker CCLRelationshipClassImage://SCHEMA_NAME:CLASS_NAME, optionally appends +STRING
        /// </summary>
        /// <param name="schemaName"></param>
        /// <param name="className"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        internal static string CreateCCLRelationshipClassImageMoniker(string schemaName, string className,
                                                              params string[] states)
        {
            return CreateCCLanImageMoniker(schemaName, className, true, states);
        }

        /// <summary>
        /// Creates a moniker CCLanImage://SCHEMA_NAME:CLASS_NAME, optionally appends +STATE
        /// </summary>
        /// <param name="classForMoniker"></param>
        /// <param name="useRelationshipClassType"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        public static string CreateCCLanImageMoniker(ICCLan classForMoniker, bool useRelationshipClassType, params string[] states)
        {
            IList<string> sortedMonikerCombPropertyNames = ImageMonikerUtils.GetSortedSearchableImageMonikerProperties(states);
            string imageMoniker = SearchStateCombinationInCustomAttribute(classForMoniker, sortedMonikerCombPropertyNames);
            if (!string.IsNullOrEmpty(imageMoniker))
                return imageMoniker;
            else
                return CreateCCLanImageMoniker(classForMoniker.Schema.Name, classForMoniker.Name, useRelationshipClassType, states);
        }
        /// <summary>
        /// Creates a moniker CCLanImage://SCHEMA_NAME:CLASS_NAME, optionally appends +STATE
        /// </summary>
        /// <param name="classForMoniker"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        public static string CreateCCLanImageMoniker(ICCLan classForMoniker, params string[] states)
        {
            return CreateCCLanImageMoniker(classForMoniker, false, states);
        }
        

        /// <summary>
        /// Creates a moniker CCLRelationshipClassImage://SCHEMA_NAME:CLASS_NAME, optionally appends +STATE
        /// </summary>
        /// <param name="classForMoniker"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        public static string CreateCCLRelationshipClassImageMoniker(ICCLRelationshipClass classForMoniker, params string[] states)
        {
            return CreateCCLanImageMoniker(classForMoniker, true, states);
        }
        /// <summary>
        /// Creates a moniker CCLInstanceImage://SCHEMA_NAME:INSTANCE_CLASS_NAME, optionally appends +STATE
        /// </summary>
        /// <param name="instanceForMoniker"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        public static string CreateCCLInstanceImageMoniker(ICCLInstance instanceForMoniker, params string[] states)
        {
            IList<string> sortedMonikerCombPropertyNames = ImageMonikerUtils.GetSortedSearchableImageMonikerProperties(states);
            // Instances take their custom image from the class definition, not the instance.
            string imageMoniker = SearchStateCombinationInCustomAttribute(instanceForMoniker.ClassDefinition, sortedMonikerCombPropertyNames);
            if (!string.IsNullOrEmpty(imageMoniker))
                return imageMoniker;
            else
            {
                var imageMon = "CCLInstanceImage://" + instanceForMoniker.ClassDefinition.Schema.Name + ":" + instanceForMoniker.ClassDefinition.Name;
                if (null != states)
                {
                    Array.Sort(states);
                    foreach (string state in states)
                    {
                        imageMon = imageMon + "+" + state;
                    }
                }

                return imageMon;
            }
        }
        /// <summary>
        /// Creates a moniker CCLInstanceImage://SCHEMA_NAME:INSTANCE_CLASS_NAME, optionally appends +STATE
        /// </summary>
        /// <param name="schemaName"></param>
        /// <param name="instanceClassName"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        public static string CreateCCLInstanceImageMoniker(string schemaName, string instanceClassName, params string[] states)
        {
            string imageMoniker = "CCLInstanceImage://" + schemaName + ":" + instanceClassName;
            if (null != states)
            {
                Array.Sort(states);
                foreach (string state in states)
                {
                    imageMoniker = imageMoniker + "+" + state;
                }
            }

            return imageMoniker;
        }

        /// <summary>
        /// Creates a moniker ECPropertyImage://SCHEMA_NAME:CLASS_NAME--PROPERTY_NAME, or ECPropertyImage://SCHEMA_NAME--PROPERTY_NAME, optionally appends +STATES
        /// </summary>
        /// <param name="schemaName"></param>
        /// <param name="className"></param>
        /// <param name="propertyName"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        internal static string CreateECPropertyImageMoniker(string schemaName, string className,
                                                             string propertyName, params string[] states)
            {
            string imageMoniker = "ECPropertyImage://" + schemaName;
            // An empty class gives "Schema--Prop", which ParseClass reads as an empty class.
            if (!string.IsNullOrEmpty(className))
                {
                imageMoniker = imageMoniker + ":" + className;
                }
            // The "--" is added even if propertyName is empty, giving a trailing "--".
            imageMoniker = imageMoniker + "--" + propertyName;
            imageMoniker = imageMoniker + ImageMonikerUtils.GetStatesString(states);
            return imageMoniker;
            }
        /// <summary>
        /// Creates a moniker ECPropertyImage://SCHEMA_NAME:CLASS_NAME--PROPERTY_NAME, or ECPropertyImage://SCHEMA_NAME--PROPERTY_NAME, optionally appends +STATES
        /// </summary>
        /// <param name="containingSchema"></param>
        /// <param name="containingClass"></param>
        /// <param name="propertyForMoniker"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        public static string CreateECPropertyImageMoniker(ICCFWork containingSchema, ICCLan containingClass, IECProperty propertyForMoniker, params string[] states)
        {
            IList<string> sortedMonikerCombPropertyNames = ImageMonikerUtils.GetSortedSearchableImageMonikerProperties(states);
            string imageMoniker = SearchStateCombinationInCustomAttribute(propertyForMoniker, sortedMonikerCombPropertyNames);
            if (!string.IsNullOrEmpty(imageMoniker))
                return imageMoniker;

            // If the containing schema is null, pass it empty
            // If the containing class is null, pass it empty as well
            string strSchemaName = string.Empty;
            string strClassName = string.Empty;
            if (null != containingSchema)
                {
                // FullName may contain a dot, which the parser treats as a version separator.
                strSchemaName = containingSchema.FullName;
                }
            if (null != containingClass)
                {
                strClassName = containingClass.Name;
                }
            return CreateECPropertyImageMoniker(strSchemaName, strClassName, propertyForMoniker.Name, states);
        }
        /// <summary>
        /// Creates a moniker ECPropertyImage://SCHEMA_NAME:CLASS_NAME--PROPERTY_NAME, optionally appends +STATES
        /// </summary>
        /// <param name="containingClass"></param>
        /// <param name="propertyForMoniker"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        public static string CreateECPropertyImageMoniker(ICCLan containingClass, IECProperty propertyForMoniker, params string[] states)
        {
            return CreateECPropertyImageMoniker(containingClass.Schema, containingClass, propertyForMoniker, states);
        }
        /// <summary>
        /// Creates a moniker ECPropertyImage://SCHEMA_NAME--PROPERTY_NAME, optionally appends +STATES
        /// </summary>
        /// <param name="propertyForMoniker"></param>
        /// <param name="schemaName"></param>
        /// <param name="states"></param>
        /// <returns></returns>
        public static string CreateECPropertyImageMoniker(IECProperty propertyForMoniker, string schemaName, params string[] states)
        {
            return CreateECPropertyImageMoniker(schemaName, string.Empty, propertyForMoniker.Name, states);
        }

        /// <summary>
        /// Creates a moniker ECLiteralImage://NativeImage
        /// </summary>
        /// <param name="literalImageId"></param>
        /// <returns></returns>
        public static string CreateECLiteralImageMoniker(string literalImageId)
        {
            return "ECLiteralImage://" + literalImageId;
        }



        /// <summary>
        /// Search matched or componenet combination of states in the custom 
        /// attribute - CustomImageSpecificationsAttribute
        /// </summary>
        /// <param name="imageCustomAttributeContainer"></param>
        /// <param name="sortedStateCombinations"></param>
        /// <returns></returns>
        private static string SearchStateCombinationInCustomAttribute(IExtensibleMetadata imageCustomAttributeContainer, IList<string> sortedStateCombinations)
        {
            if (null == imageCustomAttributeContainer || null == sortedStateCombinations)
            {
                return string.Empty;
            }

            // The first non-empty match wins, so the exact state set beats "Default". The
            // attribute lookup repeats on each pass.
            for (int stateCombIndex = 0; stateCombIndex < sortedStateCombinations.Count; stateCombIndex++)
            {
                CustomImageSpecification imageMonikers = RENRALIO.CCLObj.Standards.EncapsulatedECCustomAttribute<IExtensibleMetadata, RENRALIO.CCLObj.Standards.CustomImageSpecification>.Get(imageCustomAttributeContainer);

                string nameRefference = string.Empty;
                if (null != imageMonikers)
                {
                    nameRefference = imageMonikers.GetImageMonikerForState(sortedStateCombinations[stateCombIndex]);
                }

                if (!string.IsNullOrEmpty(nameRefference))
                {
                    return nameRefference;
                }
             }

            return string.Empty;
        }

        #endregion

        #region Override Method
        /// <summary>
        /// Returns a moniker composed of Type and ID
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Empty or null parts give null rather than a half-formed moniker.
            if ((Type != null) && (Type.Length > 0) && (ID != null) && (ID.Length > 0))
            {
                return Type + "://" + ID;
            }
            return null;
        }
        #endregion

    }
}
