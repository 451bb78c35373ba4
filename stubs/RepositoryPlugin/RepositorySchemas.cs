// Part of the stand-in repository plug-in: the schemas a new repository starts with.
using System.Collections.Generic;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;

namespace StandInRepository
{
    /// <summary>
    /// Builds the schemas written into a new repository: the two custom attribute schemas the
    /// product reads its standard classes and properties from, and the repository schema with its
    /// folders and documents, their parent relationships and a few ordinary classes. Also builds
    /// the class of the properties that create a repository.
    /// </summary>
    internal static class RepositorySchemas
    {
        /// <summary>
        /// The name of the repository schema.
        /// </summary>
        internal const string RepositorySchemaName = "StandInRepository";

        /// <summary>
        /// The name of the property of the creation properties class holding the folder of the
        /// new repository.
        /// </summary>
        internal const string LocationProperty = "Location";

        private const string FileAndFolderAttributesSchemaName = "Quaretro_Standard_CustomAttributes";
        private const string CreationSchemaName = "StandInRepositoryCreation";

        /// <summary>
        /// Returns the schemas of a new repository, each after the schemas it refers to.
        /// </summary>
        internal static IList<ICCFWork> CreateRepositorySchemas()
        {
            CCFWork standardAttributes = new CCFWork(RepositoryStandardClassesHelper.SCHEMA_NAME_STANDARD_CUSTOM_ATTRIBUTES, 1, 0, "rsca");
            CCLan standardClasses = AddClass(standardAttributes, RepositoryStandardClassesHelper.CUSTOM_ATTRIBUTE_STANDARD_CLASSES, false,
                "ProjectBaseClass", "FolderBaseClass", "DocumentBaseClass",
                "ProjectParentRelationshipClass", "FolderParentRelationshipClass", "DocumentParentRelationshipClass");

            CCFWork fileAndFolderAttributes = new CCFWork(FileAndFolderAttributesSchemaName, 1, 0, "qsca");
            CCLan fileProperties = AddClass(fileAndFolderAttributes, StandardPropertiesHelper.CustomAttributeFileProperties, false,
                "FileName", "FileSize", "DateCreated", "DateModified", "IsReadOnly", "IsHidden");
            CCLan folderProperties = AddClass(fileAndFolderAttributes, StandardPropertiesHelper.CustomAttributeFolderProperties, false,
                "FolderName", "DateCreated", "DateModified", "IsHidden");

            CCFWork repository = new CCFWork(RepositorySchemaName, 1, 0, "sir");
            repository.DisplayLabel = "Stand-in repository";

            CCLan folder = AddClass(repository, "Folder", false);
            AddProperty(folder, "GlobalId", CCLObj.StringType);
            AddProperty(folder, "Name", CCLObj.StringType);
            AddProperty(folder, "Created", CCLObj.DateTimeType);
            AddProperty(folder, "Modified", CCLObj.DateTimeType);
            AddProperty(folder, "IsHidden", CCLObj.BooleanType);
            folder.SetCustomAttribute(CreateAttribute(folderProperties,
                "FolderName", "Name", "DateCreated", "Created", "DateModified", "Modified", "IsHidden", "IsHidden"));

            CCLan document = AddClass(repository, "Document", false);
            AddProperty(document, "GlobalId", CCLObj.StringType);
            AddProperty(document, "FileName", CCLObj.StringType);
            AddProperty(document, "FileSize", CCLObj.LongType);
            AddProperty(document, "Created", CCLObj.DateTimeType);
            AddProperty(document, "Modified", CCLObj.DateTimeType);
            AddProperty(document, "IsReadOnly", CCLObj.BooleanType);
            AddProperty(document, "IsHidden", CCLObj.BooleanType);
            AddProperty(document, "Description", CCLObj.StringType);
            document.SetCustomAttribute(CreateAttribute(fileProperties,
                "FileName", "FileName", "FileSize", "FileSize", "DateCreated", "Created", "DateModified", "Modified",
                "IsReadOnly", "IsReadOnly", "IsHidden", "IsHidden"));

            CCLan equipment = AddClass(repository, "Equipment", false, "Tag", "Description");
            AddProperty(equipment, "Rating", CCLObj.IntegerType);
            AddProperty(equipment, "Weight", CCLObj.DoubleType);
            AddProperty(equipment, "Installed", CCLObj.DateTimeType);

            CCLan pump = AddClass(repository, "Pump", false);
            pump.AddBaseClass(equipment);
            AddProperty(pump, "FlowRate", CCLObj.DoubleType);

            CCLan valve = AddClass(repository, "Valve", false);
            valve.AddBaseClass(equipment);
            AddProperty(valve, "Size", CCLObj.IntegerType);

            AddParentRelationship(repository, "FolderInFolder", folder, folder);
            AddParentRelationship(repository, "DocumentInFolder", document, folder);

            CCLRelationshipClass describes = new CCLRelationshipClass("DocumentDescribesEquipment");
            describes.Source.AddClass(document);
            describes.Target.AddClass(equipment);
            repository.AddClass(describes);

            repository.SetCustomAttribute(CreateAttribute(standardClasses,
                "FolderBaseClass", "Folder", "DocumentBaseClass", "Document",
                "FolderParentRelationshipClass", "FolderInFolder", "DocumentParentRelationshipClass", "DocumentInFolder"));

            return new ICCFWork[] { standardAttributes, fileAndFolderAttributes, repository };
        }

        /// <summary>
        /// Returns the class whose instance carries the properties that create a repository: the
        /// folder where it is created.
        /// </summary>
        internal static ICCLan CreateCreationPropertiesClass()
        {
            CCFWork creation = new CCFWork(CreationSchemaName, 1, 0, "sirc");
            return AddClass(creation, "RepositoryCreationProperties", false, LocationProperty);
        }

        /// <summary>
        /// Adds a class, with string properties of the given names, to a schema.
        /// </summary>
        private static CCLan AddClass(CCFWork schema, string name, bool isStruct, params string[] stringProperties)
        {
            CCLan ccLan = new CCLan(name, isStruct);
            foreach (string property in stringProperties)
            {
                AddProperty(ccLan, property, CCLObj.StringType);
            }
            schema.AddClass(ccLan);
            return ccLan;
        }

        private static void AddProperty(CCLan ccLan, string name, IECType type)
        {
            ccLan.Add(new ECProperty(name, type));
        }

        /// <summary>
        /// Adds a relationship class from a child class (source) to its parent class (target),
        /// with at most one parent.
        /// </summary>
        private static void AddParentRelationship(CCFWork schema, string name, ICCLan child, ICCLan parent)
        {
            CCLRelationshipClass relationship = new CCLRelationshipClass(name);
            relationship.Strength = StrengthType.Holding;
            relationship.StrengthDirection = RelatedInstanceDirection.Backward;
            relationship.Source.AddClass(child);
            relationship.Target.AddClass(parent);
            relationship.Target.Cardinality = RelationshipCardinality.ZeroOne;
            schema.AddClass(relationship);
        }

        /// <summary>
        /// Creates a custom attribute of the class from pairs of property names and values.
        /// </summary>
        private static ICCLInstance CreateAttribute(ICCLan attributeClass, params string[] namesAndValues)
        {
            ICCLInstance attribute = attributeClass.CreateInstance();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                attribute.SetAsString(namesAndValues[i], namesAndValues[i + 1]);
            }
            return attribute;
        }
    }
}
