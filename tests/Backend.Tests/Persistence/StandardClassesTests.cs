/*
 * Checks how the standard classes of a repository and the standard properties of a class are read
 * from custom attributes. The first test reads the repository's standard folder, document and
 * relationship classes and the file and folder property mappings. The second updates an XML copy
 * of the schema to name a project class, imports a second schema with a marked relationship, and
 * checks that the answers change on the same connection. The third builds schemas in memory to
 * check the user and user group descriptors, and the exceptions raised when a mapping names a
 * missing property or a property of another type. AddClass and CreateAttribute build classes with
 * string properties and attribute instances from name-value pairs.
 */
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Repository;
using Xunit;
using CCLObjRoot = RENRALIO.CCLObj.CCLObj;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// The standard classes a repository names in its schemas (RepositoryStandardClassesHelper
    /// and its cache on the connection) and the standard properties the custom attributes of a
    /// class map (StandardPropertiesHelper, File/FolderPropertiesHelper and the user and user
    /// group descriptors).
    /// </summary>
    public class StandardClassesTests
    {
        /// <summary>
        /// The user, group and file attribute classes of the third test are created in a schema of
        /// this name, which StandardPropertiesHelper's attribute lookups are expected to match.
        /// </summary>
        private const string StandardPropertiesSchema = "Quaretro_Standard_CustomAttributes";

        [Fact]
        public void TheRepositoryNamesItsStandardClassesAndProperties()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ICCFWork schema = RepositoryQueries.Schema(connection);

                // Assert.Same checks identity, so the helper must return the very schema object
                // the service located, not a copy.
                Assert.Same(schema, RepositoryStandardClassesHelper.RepositoryCCFWork(connection));
                Assert.Same(schema["Folder"], RepositoryStandardClassesHelper.FolderClass(connection));
                Assert.Same(schema["Document"], RepositoryStandardClassesHelper.DocumentClass(connection));
                Assert.Same(schema["FolderInFolder"], RepositoryStandardClassesHelper.FolderParentRelationshipClass(connection));
                Assert.Same(schema["DocumentInFolder"], RepositoryStandardClassesHelper.DocumentParentRelationshipClass(connection));
                // The sample repository names no project class, so both project lookups are null
                // and SupportsProjects is false.
                Assert.Null(RepositoryStandardClassesHelper.ProjectClass(connection));
                Assert.Null(RepositoryStandardClassesHelper.ProjectParentRelationshipClass(connection));
                Assert.True(RepositoryStandardClassesHelper.SupportsDocuments(connection));
                Assert.True(RepositoryStandardClassesHelper.SupportsFolders(connection));
                Assert.False(RepositoryStandardClassesHelper.SupportsProjects(connection));

                // The descriptor fields hold property names of the class, not values; Document
                // maps the standard date fields to Created and Modified.
                FilePropertiesDescriptor file = StandardPropertiesHelper.GetFilePropertiesDescriptor(schema["Document"]);
                Assert.True(file.HasValues);
                Assert.Equal(new[] { "FileName", "FileSize", "Created", "Modified", "IsReadOnly", "IsHidden" },
                    new[] { file.FileName, file.FileSize, file.DateCreated, file.DateModified, file.IsReadOnly, file.IsHidden });
                // FilePropertiesHelper gives the same mapping as the descriptor.
                Assert.Equal("Created", FilePropertiesHelper.GetStandardProperties(schema["Document"]).DateCreated);

                FolderPropertiesDescriptor folder = StandardPropertiesHelper.GetFolderPropertiesDescriptor(schema["Folder"]);
                Assert.Equal(new[] { "Name", "Created", "Modified", "IsHidden" }, new[] { folder.FolderName, folder.DateCreated, folder.DateModified, folder.IsHidden });
                Assert.Equal("Name", FolderPropertiesHelper.GetStandardProperties(schema["Folder"]).FolderName);

                // A class without the matching attribute gets null rather than an exception.
                Assert.Null(StandardPropertiesHelper.GetFilePropertiesDescriptor(schema["Equipment"]));
                Assert.Null(StandardPropertiesHelper.GetFolderPropertiesDescriptor(schema["Document"]));
                Assert.Null(StandardPropertiesHelper.GetUserPropertiesDescriptor(schema["Document"]));
            }
        }

        [Fact]
        public void TheStandardClassesFollowTheSchemasOfTheConnection()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ICCFWork schema = RepositoryQueries.Schema(connection);
                Assert.Null(RepositoryStandardClassesHelper.ProjectClass(connection));

                // The repository now names its folders its projects as well.
                ICCFWork updated = RepositoryQueries.CopySchema(connection, schema);
                ICCLInstance standardClasses = updated.GetCustomAttributes(RepositoryStandardClassesHelper.SCHEMA_NAME_STANDARD_CUSTOM_ATTRIBUTES,
                    RepositoryStandardClassesHelper.CUSTOM_ATTRIBUTE_STANDARD_CLASSES);
                // Naming Folder as the project class and FolderInFolder as its parent relationship
                // is what turns SupportsProjects from false to true below.
                standardClasses.SetAsString("ProjectBaseClass", "Folder");
                standardClasses.SetAsString("ProjectParentRelationshipClass", "FolderInFolder");
                RepositoryQueries.Service.UpdateSchema(connection, TestRepository.PluginId, updated, null);

                // After the update the helper answers from the updated schema on the same
                // connection, and the project class belongs to the schema that RepositoryCCFWork
                // now returns.
                Assert.Equal("Folder", RepositoryStandardClassesHelper.ProjectClass(connection).Name);
                Assert.Same(RepositoryStandardClassesHelper.RepositoryCCFWork(connection), RepositoryStandardClassesHelper.ProjectClass(connection).Schema);
                Assert.True(RepositoryStandardClassesHelper.SupportsProjects(connection));

                // A relationship marked as leading to extended properties is found from both its ends.
                RepositoryQueries.Service.ImportSchema(connection, TestRepository.PluginId, CreateExtrasSchema(schema["Document"]), null);
                ICCFWork extras = RepositoryQueries.Service.LocateSchema(connection, "Extras", 1, 0, SchemaMatchType.Latest);
                Assert.True(RepositoryStandardClassesHelper.IsExtendedPropertyRelationship(extras["DocumentHasExtra"]));
                Assert.False(RepositoryStandardClassesHelper.IsExtendedPropertyRelationship(schema["DocumentInFolder"]));
                // From Document the marked relationship runs forward to Extra, and from Extra it
                // runs backward; Pump has no marked relationship, so its list is empty.
                QueryRelatedClassSpecifier fromDocument = RepositoryStandardClassesHelper.GetExtendedPropertiesRelationships(connection, schema["Document"]).Single();
                Assert.Equal(new object[] { "DocumentHasExtra", RelatedInstanceDirection.Forward, "Extra" },
                    new object[] { fromDocument.RelationshipClass.Name, fromDocument.RelatedDirection, fromDocument.RelatedClass.Name });
                Assert.Equal(RelatedInstanceDirection.Backward, RepositoryStandardClassesHelper.GetExtendedPropertiesRelationships(connection, extras["Extra"]).Single().RelatedDirection);
                Assert.Empty(RepositoryStandardClassesHelper.GetExtendedPropertiesRelationships(connection, schema["Pump"]));
            }
        }

        [Fact]
        public void UserAndUserGroupDescriptorsMapTheirAttributes()
        {
            CCFWork attributes = new CCFWork(StandardPropertiesSchema, 1, 0, "qsca");
            CCLan userAttribute = AddClass(attributes, StandardPropertiesHelper.CustomAttributeUserProperties, "Name", "Description", "LoginIdentifier", "PrimaryEmail");
            CCLan groupAttribute = AddClass(attributes, StandardPropertiesHelper.CustomAttributeUserGroupProperties, "Name", "IsSecurityGroup");
            CCLan fileAttribute = AddClass(attributes, StandardPropertiesHelper.CustomAttributeFileProperties, "FileName", "FileSize");
            CCFWork people = new CCFWork("People", 1, 0, "ppl");
            CCLan user = AddClass(people, "User", "FullName", "Login", "Mail");
            // The attribute pairs map standard names to the class's own property names;
            // Description and WorkPhone are left unset and come back as null.
            user.SetCustomAttribute(CreateAttribute(userAttribute, "Name", "FullName", "LoginIdentifier", "Login", "PrimaryEmail", "Mail"));
            CCLan group = AddClass(people, "Group", "Title");
            // Secure is a boolean while the other properties are strings, and the group mapping to
            // it is accepted.
            group.Add(new ECProperty("Secure", CCLObjRoot.BooleanType));
            group.SetCustomAttribute(CreateAttribute(groupAttribute, "Name", "Title", "IsSecurityGroup", "Secure"));

            UserPropertiesDescriptor userProperties = StandardPropertiesHelper.GetUserPropertiesDescriptor(user);
            Assert.True(userProperties.HasValues);
            Assert.Equal(new[] { "FullName", "Login", "Mail", null, null }, new[] { userProperties.Name, userProperties.LoginIdentifier, userProperties.PrimaryEmail, userProperties.Description, userProperties.WorkPhone });
            UserGroupPropertiesDescriptor groupProperties = StandardPropertiesHelper.GetUserGroupPropertiesDescriptor(group);
            Assert.Equal(new[] { "Title", "Secure" }, new[] { groupProperties.Name, groupProperties.IsSecurityGroup });
            // User carries only a user attribute, so it has no group descriptor.
            Assert.Null(StandardPropertiesHelper.GetUserGroupPropertiesDescriptor(user));

            // An attribute naming a property the class lacks, or one of another type, is refused.
            CCLan stranger = AddClass(people, "Stranger", "Login");
            // Stranger has Login, but the mapping names FullName, which it lacks, so building the
            // user descriptor throws StandardPropertyException.
            stranger.SetCustomAttribute(CreateAttribute(userAttribute, "Name", "FullName"));
            Assert.Throws<StandardPropertyException>(() => StandardPropertiesHelper.GetUserPropertiesDescriptor(stranger));
            CCLan sheet = AddClass(people, "Sheet", "File");
            sheet.Add(new ECProperty("Size", CCLObjRoot.IntegerType));
            // Both mapped properties exist on Sheet, but Size is an integer, and the file
            // descriptor refuses the mapping with StandardFilePropertyException.
            sheet.SetCustomAttribute(CreateAttribute(fileAttribute, "FileName", "File", "FileSize", "Size"));
            Assert.Throws<StandardFilePropertyException>(() => StandardPropertiesHelper.GetFilePropertiesDescriptor(sheet));
        }

        /// <summary>
        /// A schema whose relationship from documents to their extras is marked as leading to
        /// extended properties.
        /// </summary>
        private static ICCFWork CreateExtrasSchema(ICCLan document)
        {
            CCFWork extras = new CCFWork("Extras", 1, 0, "ext");
            // An instance of this class, which has no properties, is set below as the
            // relationship's custom attribute to mark it as leading to extended properties.
            CCLan marker = AddClass(extras, "RelatesToExtendedPropertyObject");
            CCLan extra = AddClass(extras, "Extra", "Note");
            CCLRelationshipClass hasExtra = new CCLRelationshipClass("DocumentHasExtra");
            // The source is the repository's own Document class, so the relationship reaches from
            // the repository schema into Extras.
            hasExtra.Source.AddClass(document);
            hasExtra.Target.AddClass(extra);
            hasExtra.SetCustomAttribute(marker.CreateInstance());
            extras.AddClass(hasExtra);
            return extras;
        }

        /// <summary>
        /// Every listed property is a string; callers add any other type afterwards, as with Secure
        /// and Size.
        /// </summary>
        private static CCLan AddClass(CCFWork schema, string name, params string[] stringProperties)
        {
            CCLan ccLan = new CCLan(name, false);
            foreach (string property in stringProperties)
            {
                ccLan.Add(new ECProperty(property, CCLObjRoot.StringType));
            }
            schema.AddClass(ccLan);
            return ccLan;
        }

        private static ICCLInstance CreateAttribute(ICCLan attributeClass, params string[] namesAndValues)
        {
            ICCLInstance attribute = attributeClass.CreateInstance();
            // Arguments alternate name and value and are taken two at a time, so the count must be
            // even, since i + 1 is read on each step.
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                attribute.SetAsString(namesAndValues[i], namesAndValues[i + 1]);
            }
            return attribute;
        }
    }
}
