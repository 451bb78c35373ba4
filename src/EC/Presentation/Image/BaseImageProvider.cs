using System;
using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using System.Drawing;
using RENRALIO.Collections;

namespace RENRALIO.EC.Presentation.Image
    {
    /// <summary>
    /// Base image provider that helps in parsing the external file name passed 
    /// to get all candidate file names. Derived classes need to implement
    /// GetExternalResource method to return image from respective repositories.
    /// </summary>
    public abstract class BaseImageProvider : ImageProvider
        {
        /// <summary>
        /// Keyed by the string from GetCacheKey, so the same type and ID at a different size is
        /// cached as a separate entry.
        /// </summary>
        private Dictionary<string, ECImage> m_imageCache;

        /// <summary>
        /// Constructor
        /// </summary>
        public BaseImageProvider()
            {
            m_imageCache = new Dictionary<string, ECImage>();
            }

        #region ImageService Overrides
        /// <summary>
        /// Returns whether the image provider type is supported or not
        /// </summary>
        /// <param name="imageMonikerType"></param>
        /// <returns></returns>
        public bool IsImageMonikerTypeSupported(string imageMonikerType)
            {
            // A new list is built on every call, so each check allocates; matching is exact and
            // case-sensitive.
            return SupportedImageMonikerTyeps.Contains(imageMonikerType);
            }

        /// <summary>
        /// Returns the list of supported Image moniker types
        /// </summary>
        public List<string> SupportedImageMonikerTyeps
        {
            get
                {
                // "SearchResultsImage" is not in this list, yet GetCandidateImageNames still
                // parses it, so a caller that checks support first never reaches that branch.
                return new List<string> { "CCFWorkImage", "CCLanImage", "CCLRelationshipClassImage", "CCLInstanceImage", "ECPropertyImage", "ECLiteralImage", "ECRepositoryImage" };
                }
        }


        /// <summary>
        /// Returns list of candidate image file names based on the image Key Type
        /// </summary>
        /// <param name="imageKey"></param>
        /// <returns></returns>
        public IList<string> GetCandidateImageNames(ImageKey imageKey)
            {
            IList<string> imageNames = new List<string>();

            // Relationship classes and instances share the class parser, so all three types yield
            // the same candidate ordering for the same ID.
            switch (imageKey.Type)
                {
                case "CCFWorkImage":
                    return ParseSchemaImageMoniker(imageKey);

                case "CCLanImage":
                    return ParseClassImageMoniker(imageKey);

                case "CCLRelationshipClassImage":
                    return ParseClassImageMoniker(imageKey);

                case "CCLInstanceImage":
                    return ParseInstanceImageMoniker(imageKey);

                case "ECPropertyImage":
                    return ParsePropertyImageMoniker(imageKey);

                case "ECRepositoryImage":
                    return ParseECRepositoryImageMoniker(imageKey);

                case "SearchResultsImage":
                    return ParseSearchResultsImageMoniker(imageKey);

                case "ECLiteralImage":
                    // A literal ID is used as-is with no state or schema splitting; any "+" or ":"
                    // stays in the file name.
                    imageNames.Add(imageKey.ID);
                    return imageNames;

                default:
                    // Invalid type
                    string strInvalidType = "The ImageKey (Type:" + imageKey.Type + ", ID:" + imageKey.ID +
                                            ") passed for parsing has invalid type";
                    // Unknown types log and assert, then fall through to an empty list so callers
                    // see no candidates rather than an exception.
                    ECSystem.Logging.LoggerManager.LogErrorAndAssert(Logger.Instance, strInvalidType);

                    return imageNames;
                }
            }

        /// <summary>
        /// Everything after the first "+" is states; "A+x+y" gives withoutStates "A" and states {x,
        /// y}. Doubled or trailing "+" produce empty state entries.
        /// </summary>
        private static string[] ParseStates(string imageId, out string withoutStates)
            {
            // Separate states if any are specified
            int stateStartIndex = imageId.IndexOf("+", StringComparison.Ordinal);
            if (-1 == stateStartIndex)
                {
                withoutStates = imageId;
                return new string[0];
                }
            else
                {
                withoutStates = imageId.Substring(0, stateStartIndex);
                return imageId.Substring(stateStartIndex + 1).Split('+');
                }
            }

        private static IList<string> ParseSchema(string withoutStates, out string withoutSchema, bool includeVersionedCCLName)
            {
            IList<string> imageNames = new List<string>();
            // With no ":" the whole string is the schema and withoutSchema stays empty, so class
            // and property parsing see "".
            int schemaEndIndex = withoutStates.Length;
            withoutSchema = "";
            if (withoutStates.Contains(":"))
                {
                schemaEndIndex = withoutStates.IndexOf(':');
                withoutSchema = withoutStates.Substring(schemaEndIndex + 1);
                }

            // Check for versioned schemaName. Do not include the versioned schemaName (SchemaName.VersionString), if the 
            // CCLan needs to send a image moniker containing only schema name. For ex; take a CCLan "Schema1.Schema1_1","name1".
            // According to the standards, the string moniker should be "Schema1-name1". The moniker should not be parsed into 
            // "Schema1" and "Schema1_1". Only "Schema1" is acceptable since latest version is taken from the folder path.
            // Take a CCLan "Schema1.Schema1_1" with relationship. In this case, "Schema1.Schema1_1" and "Schema1" are both valid
            // monikers. 
            string schemaName = withoutStates.Substring(0, schemaEndIndex);
            // A dot at index 0 is not treated as a version separator; only "Name.Version" with a
            // non-empty name is.
            if (schemaName.IndexOf('.') > 0)
                {
                if (includeVersionedCCLName)
                    {
                    imageNames.Add(schemaName);
                    }
                }
            else
                {
                // The list order matters: the full versioned name comes before the bare name, so
                // the more specific image is tried first.
                imageNames.Add(schemaName);
                }

            // Add the concatenated name (e.g. Schema1)
            if (schemaName.IndexOf('.') > 0)
                {
                // "Schema1.Schema1_1" yields "Schema1" here; only the text before the first dot is
                // kept.
                string name = schemaName.Substring(0, schemaName.IndexOf('.'));
                imageNames.Add(name);
                }
            return imageNames;
            }

        private static string ParseClass(string withoutSchamaAndStates, out string withoutClass)
            {
            int classEndIndex = withoutSchamaAndStates.Length;
            // Class ends at the first "--"; withoutClass keeps the "--" so ParseProperty can find
            // it again.
            if (withoutSchamaAndStates.Contains("--"))
                {
                classEndIndex = withoutSchamaAndStates.IndexOf("--", StringComparison.Ordinal);
                }

            withoutClass = withoutSchamaAndStates.Substring(classEndIndex);
            return withoutSchamaAndStates.Substring(0, classEndIndex);
            }

        private static string ParseProperty(string withoutSchamaClassAndStates)
            {
            int indexofhyphenhyphen = withoutSchamaClassAndStates.IndexOf("--", StringComparison.Ordinal);
            if (indexofhyphenhyphen >= 0)
                {
                // "--Prop" gives "Prop"; with no "--" the property is empty.
                return withoutSchamaClassAndStates.Substring(indexofhyphenhyphen + 2);
                }
            else
                {
                return "";
                }
            }

        private static void ExtractComponentsFromImageId(ImageKey imageKey, out IList<string> schemaNames, out string className, out string propertyName, out IList<string> stateCombinations, bool includeVersionedCCLName)
            {
            string str;
            // Get rid of states from the string first
            string[] states = ParseStates(imageKey.ID, out str);
            // Combinations come back largest first and exclude the empty set, so two states give
            // "x+y", then the singles.
            stateCombinations = ImageMonikerUtils.GetStateCombinations(states, '+');

            // Schema name always exists, first component
            string strWithoutSchema;
            schemaNames = ParseSchema(str, out strWithoutSchema, includeVersionedCCLName);

            // Class name is the second component
            string strWithoutClass;
            className = ParseClass(strWithoutSchema, out strWithoutClass);

            // Property is the third component
            propertyName = ParseProperty(strWithoutClass);
            }

        private static void ExtractComponentsFromImageId(ImageKey imageKey, out string imageIdWithoutStates, out IList<string> stateCombinations)
            {
            string imageIdString;
            // Get rid of states from the string first
            string[] states = ParseStates(imageKey.ID, out imageIdString);
            stateCombinations = ImageMonikerUtils.GetStateCombinations(states, '+');
            imageIdWithoutStates = imageIdString;
            }
        #endregion

        #region Image Parsers
        /// <summary>
        /// Parses SchemaImageMoniker to get a candidate list of external file names
        /// </summary>
        /// <param name="imageKey"></param>
        /// <returns></returns>
        private static IList<string> ParseSchemaImageMoniker(ImageKey imageKey)
            {
            // Fully qualified format of SchemaImageMoniker is CCFWorkImage://SchemaName+State1+State2....
            IList<string> schemaNames;
            string className, propertyName;
            IList<string> states;

            // Extract all the components first on base moniker...
            ExtractComponentsFromImageId(imageKey, out schemaNames, out className, out propertyName, out states, true);
            IList<string> strNames = new List<string>();

            //Step1: go through the sorted scehmaname list and check the existence of its speific combination first
            foreach (string schemaName in schemaNames)
                {
                AddToCollectionWithCombinations(strNames, schemaName, className, propertyName, states);
                // The bare schema name is the stateless fallback and is added once, after its
                // state variants.
                if (!strNames.Contains(schemaName))
                    {
                    strNames.Add(schemaName);
                    }
                }

            // Base Image is schema image
            return strNames;
            }

        /// <summary>
        /// Parses ClassImageMoniker to get a candidate list of external file names
        /// </summary>
        /// <param name="imageKey"></param>
        /// <returns></returns>
        private static IList<string> ParseClassImageMoniker(ImageKey imageKey)
            {
            // Fully qualified format of ClassImageMoniker is CCLanImage://SchemaName:ClassName+State1+State2....
            IList<string> schemaNames;
            string className, propertyName;
            IList<string> states;

            // Extract all the components first on base moniker...
            ExtractComponentsFromImageId(imageKey, out schemaNames, out className, out propertyName, out states, false);

            //Step2: go though the sorted scehmaname list and check the existence of its speific combination with class name
            IList<string> strNames = new List<string>();
            // The empty entry makes the loop also emit class-only names with states after all
            // schema-qualified ones. This mutates the list returned by ParseSchema, which is local
            // here.
            schemaNames.Add(string.Empty);
            foreach (string schemaName in schemaNames)
                {
                AddToCollectionWithCombinations(strNames, schemaName, className, propertyName, states);
                if (!string.IsNullOrEmpty(schemaName) && !string.IsNullOrEmpty(className))
                    {
                    // Stateless "Schema-Class" follows that schema's stated variants, so
                    // state-specific images win over the plain one.
                    strNames.Add(schemaName + "-" + className);
                    }
                }

            // Class can exist without schema name, we are at Schema Name empty state, so add class name with states
            if (!string.IsNullOrEmpty(className) && !strNames.Contains(className))
                strNames.Add(className);

            // Base Image is class image
            return strNames;
            }

        /// <summary>
        /// Parses PropertyImageMoniker to get a candidate list of external file names from repositories
        /// </summary>
        /// <param name="imageKey"></param>
        /// <returns></returns>
        private static IList<string> ParsePropertyImageMoniker(ImageKey imageKey)
            {
            // Fully qualified format of PropertyImageMoniker is ECPropertyImage://SchemaName:ClassName--PropertyName+State1+State2....
            IList<string> schemaNames;
            string className, propertyName;
            IList<string> states;
            // Extract all the components first on base moniker...
            ExtractComponentsFromImageId(imageKey, out schemaNames, out className, out propertyName, out states, false);
            IList<string> strNames = new List<string>();

            // Schema+States
            foreach (string schemaName in schemaNames)
                {
                AddToCollectionWithCombinations(strNames, schemaName, className, propertyName, states);

                if (!string.IsNullOrEmpty(className))
                    {
                    // An empty class yields "Schema--Prop+state" names, letting a schema-level
                    // property image stand in for a class-specific one.
                    AddToCollectionWithCombinations(strNames, schemaName, string.Empty, propertyName, states);
                    }

                // Schema-Property without states
                if (!string.IsNullOrEmpty(schemaName) && !string.IsNullOrEmpty(propertyName))
                    {
                    // For "S:C--P" and one state x the list so far is "S-C--P+x", "S-C--P",
                    // "S--P+x", "S--P".
                    strNames.Add(schemaName + "--" + propertyName);
                    }
                }

            // Schema can exist without schema name, we are at Schema Name empty state, so add Schema name with states
            if (!string.IsNullOrEmpty(propertyName))
                {
                // Both schema and class empty gives "P+state" entries and the last fallback is
                // bare "P".
                AddToCollectionWithCombinations(strNames, string.Empty, string.Empty, propertyName, states);

                // Add without states to match last condition
                strNames.Add(propertyName);
                }

            return strNames;
            }

        private static IList<string> ParseSearchResultsImageMoniker(ImageKey imageKey)
            {
            IList<string> imageNames = new List<string>();

            IList<string> stateCombinations;
            string imageIdString;

            // Extract components from moniker excluding states...
            ExtractComponentsFromImageId(imageKey, out imageIdString, out stateCombinations);

            // Add states to end of class image name
            for (int i = 0; i < stateCombinations.Count; i++)
                {
                // No schema/class split is done; the whole ID minus states is one name, e.g.
                // "Id+x+y", "Id+x", "Id+y", "Id".
                imageNames.Add(imageIdString + "+" + stateCombinations[i]);
                }

            // Base Image is class image without any states
            imageNames.Add(imageIdString);

            return imageNames;
            }

        /// <summary>
        /// Parses RepositoryImageMoniker to get the ImageName
        /// </summary>
        /// <param name="imageKey"></param>
        /// <returns></returns>
        private static IList<string> ParseECRepositoryImageMoniker(ImageKey imageKey)
            {
            IList<string> imageNames = new List<string>();

            // Fully qualified format of RepositoryImageMoniker is ECRepositoryImage://PluginID+State1+State2...
            IList<string> stateCombinations;
            string imageIdString;

            // Extract components from moniker excluding states...
            ExtractComponentsFromImageId(imageKey, out imageIdString, out stateCombinations);

            // Add states to end of class image name
            for (int i = 0; i < stateCombinations.Count; i++)
                {
                // Same expansion as search results: the plugin ID with each state combination,
                // then bare.
                imageNames.Add(imageIdString + "+" + stateCombinations[i]);
                }

            // Base Image is class image without any states
            imageNames.Add(imageIdString);

            return imageNames;
            }

        #endregion

        #region Private Methods
        private static void AddToCollectionWithCombinations(IList<string> collectionToAppend, string schemaName, string className, string propertyName, IList<string> states)
            {
            // Builds "Schema-Class--Prop", dropping separators for missing parts: no class gives
            // "Schema--Prop", only property gives "Prop".
            string baseString = string.Empty;
            if (!string.IsNullOrEmpty(schemaName))
                baseString = schemaName;
            if (!string.IsNullOrEmpty(className))
                {
                if (!string.IsNullOrEmpty(schemaName))
                    baseString = baseString + "-";

                baseString = baseString + className;
                }
            if (!string.IsNullOrEmpty(propertyName))
                {
                if (!string.IsNullOrEmpty(schemaName) || !string.IsNullOrEmpty(className))
                    {
                    baseString = baseString + "--" + propertyName;
                    }
                else
                    baseString = baseString + propertyName;
                }

            // Add the base string
            for (int i = 0; i < states.Count; i++)
                {
                // Only stated names are added here; callers add the stateless fallbacks
                // themselves.
                collectionToAppend.Add(baseString + "+" + states[i]);
                }

            // When both class and property exist the stateless full name is added here, using
            // schemaName even if empty, giving "-Class--Prop".
            if (!string.IsNullOrEmpty(className) && !string.IsNullOrEmpty(propertyName))
                {
                collectionToAppend.Add(schemaName + "-" + className + "--" + propertyName);
                }
            }
        #endregion

        #region Cache Methods
        /// <summary>
        /// Tries to get the given image out of cache
        /// </summary>
        /// <param name="cachedImageKey"></param>
        /// <param name="cachedImage"></param>
        /// <returns>
        /// Whether there was an image in the cache for the given key.  If not, 
        /// the provider must go to disk to gather and EC image.
        /// </returns>
        protected bool TryGetCachedImage(ImageKey cachedImageKey, out ECImage cachedImage, IExtendedParameters extendedParameters)
            {
            // When bypassing, the out value must still be set and the caller is told to load
            // afresh.
            if (IsBypassingCache(extendedParameters))
                {
                cachedImage = null;
                return false;
                }

            string cacheKey = GetCacheKey(cachedImageKey);
            // A missing key leaves cachedImage null and returns false.
            return m_imageCache.TryGetValue(cacheKey, out cachedImage);
            }

        /// <summary>
        /// Places an EC image in this provider's cache
        /// </summary>
        /// <param name="cachedImageKey"></param>
        /// <param name="imageToCache"></param>
        protected void CacheECImage(ImageKey cachedImageKey, ECImage imageToCache, IExtendedParameters extendedParameters)
            {
            if (IsBypassingCache(extendedParameters)) { return; }

            string cacheKey = GetCacheKey(cachedImageKey);

            // An existing entry is overwritten, so the newest image for a key wins; a null image
            // can be stored.
            if (m_imageCache.ContainsKey(cacheKey))
                {
                m_imageCache[cacheKey] = imageToCache;
                }
            else
                {
                m_imageCache.Add(cacheKey, imageToCache);
                }
            }

        /// <summary>
        /// Clears the cache
        /// </summary>
        protected void ClearCache()
            {
            // The null check guards subclasses that call this before the base constructor has run
            // assignments.
            if (null != m_imageCache)
                {
                m_imageCache.Clear();
                }
            }

        private static string GetCacheKey(ImageKey cachedImageKey)
            {
            // 16x16 CCLanImage "S:C" gives "CCLanImage_S:C_16_16". An ID containing "_" could
            // collide with a different type/ID split.
            return cachedImageKey.Type + "_" + cachedImageKey.ID + "_" + cachedImageKey.Size.Height + "_" + cachedImageKey.Size.Width;
            }
        #endregion

        #region Private Methods
        private static IList<string> ParseInstanceImageMoniker(ImageKey imageKey)
            {
            //Parsing instance same as Class
            return ParseClassImageMoniker(imageKey);
            }

        /// <summary>
        /// Determines whether the caller requests for not reading from cache and will return an in memory image.
        /// This will be used cases where reading from local file system is not desired, as in the case of Element Definition ;
        /// you can have two different elements having the same name ( but with in different namespaces ) and they have to be displayed with 
        /// specific images even if their shortnames are same.
        /// </summary>
        /// <param name="extendedParameters"></param>
        /// <returns></returns>
        private static bool IsBypassingCache(IExtendedParameters extendedParameters)
            {
            // Get "BypassImageCaching" from extended parameters
            bool bBypassImageCache = false;
            // The value is unboxed as bool, so a non-bool stored under this key throws
            // InvalidCastException.
            if ((null != extendedParameters) && (extendedParameters.ContainsKey("BypassImageCaching")))
                bBypassImageCache = (bool)extendedParameters["BypassImageCaching"];

            return bBypassImageCache;
            }
        #endregion
        }
    }
