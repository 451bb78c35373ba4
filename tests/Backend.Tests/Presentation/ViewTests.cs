/*
 * Tests the view service and the field helpers on the schema of a TestRepository. Views come from
 * ViewServiceFactory: either the session's root view or the view of a selection made with
 * PresentationSupport.Select. Each view holds content groups, and the tests check the names,
 * order, types and visibility of their FieldDisplayInfos. The later tests build ContentGroups and
 * FieldDisplayInfos directly from queries made with QueryHelper, and check the value lists that
 * ValueListsModifier and RelationshipModifierField store in a field's custom attributes.
 * DisplayStrings reads those lists back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.EC.Presentation;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.EC.Presentation.View;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Tests.Persistence;
using Xunit;

namespace RENRALIO.Tests.Presentation
{
    /// <summary>
    /// The view service gives the root view and, from the stand-in plug-in's view provider, a
    /// content group per class of the contents of a selection with fields from the class's
    /// properties; and the field helpers a provider builds views with.
    /// </summary>
    public class ViewTests
    {
        [Fact]
        public void TheRootViewListsTheNavigationNodesByName()
        {
            using (TestRepository repository = new TestRepository())
            {
                // The root view needs only the session, and the other arguments are passed as
                // null.
                ECView view = ViewServiceFactory.GetService().GetRootView(repository.Session, null, null, null);

                // The root view has exactly one group, the group of navigation nodes.
                ContentGroup group = view.ContentGroups.Single();
                Assert.Equal(PresentationConstants.CONTENTGROUP_NAVNODES, group.Name);
                Assert.Equal(new[] { PresentationConstants.FIELD_NODE, PresentationConstants.FIELD_IMAGEMONIKER, PresentationConstants.FIELD_NAME },
                    group.FieldDisplayInfos.Select(field => field.Name));
                // Only the name field is visible. The node and image moniker fields stay hidden
                // but carry each row's node and its image.
                Assert.Equal(new[] { false, false, true }, group.FieldDisplayInfos.Select(field => field.Visible));
                Assert.True(group.FieldDisplayInfos[1].IsImageField);
                Assert.Equal(typeof(NavNode), group.FieldDisplayInfos[0].Type);
                Assert.Equal("Name", group.FieldDisplayInfos[2].Label);
            }
        }

        [Fact]
        public void TheViewOfASelectionHasAGroupPerClassWithFieldsFromItsProperties()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                NavNode projects = NavigationServiceFactory.GetService().GetNodeByMoniker(connection, "StandInRepository:f-projects");

                // Selecting the Projects folder gives one group per class of its contents, named
                // by the schema-qualified class name: Folder for Alpha and Beta, then Document for
                // readme.txt.
                ECView view = ViewServiceFactory.GetService().GetView(connection, PresentationSupport.Select(projects), null, null, null);

                Assert.Equal(new[] { "StandInRepository:Folder", "StandInRepository:Document" }, view.ContentGroups.Select(group => group.Name));
                ContentGroup folders = view.ContentGroups[0];
                Assert.Equal(PresentationConstants.DISPLAY_TYPE_FLEXIBLEGRID, folders.DisplayType);
                // The folder's label property, Name, comes first.
                Assert.Equal(new[] { "Name", "GlobalId", "Created", "Modified", "IsHidden" }, folders.FieldDisplayInfos.Select(field => field.Name));
                ContentGroup documents = view.ContentGroups[1];
                // Documents have no label property moved to the front, so the fields follow the
                // class's property order, beginning with GlobalId.
                Assert.Equal(new[] { "GlobalId", "FileName", "FileSize", "Created", "Modified", "IsReadOnly", "IsHidden", "Description" },
                    documents.FieldDisplayInfos.Select(field => field.Name));
                // Index 2 is FileSize. Its accessor is the property name, evaluated as an EC
                // expression, and its type is long.
                FieldDisplayInfo size = documents.FieldDisplayInfos[2];
                Assert.Equal(typeof(long), size.Type);
                Assert.Equal("FileSize", size.PropertyAccessor);
                Assert.True(size.IsECExpressionPropertyAccessor);
                Assert.True(size.Visible);
                // The field's table has one entry, keyed by the class name Document.
                Assert.Equal(new object[] { "Document" }, size.FieldDisplayInfoTable.Keys.Cast<object>());
                Assert.False(documents.HasRelatedFields);

                // The repository root is no selection: the groups of the top-level instances.
                ECView rootView = ViewServiceFactory.GetService().GetView(connection,
                    PresentationSupport.Select(NavigationServiceFactory.GetService().GetRepositoryConnectionNode(connection)), null, null, null);
                // The group names are compared with the "StandInRepository:" prefix removed. Index
                // 2 is Pump, which the next assert uses.
                Assert.Equal(new[] { "Folder", "Document", "Pump", "Valve", "Equipment" },
                    rootView.ContentGroups.Select(group => group.Name.Substring("StandInRepository:".Length)));
                // FlowRate comes after the properties that Pump shares with Valve; the shared
                // properties are exactly the ones listed in the Pump and Valve test below.
                Assert.Equal(new[] { "Tag", "Description", "Rating", "Weight", "Installed", "FlowRate" },
                    rootView.ContentGroups[2].FieldDisplayInfos.Select(field => field.Name));

                // A preferred display type the provider does not claim leaves the view empty.
                Assert.Null(ViewServiceFactory.GetService().GetView(connection, null, null, PresentationConstants.PREFERRED_DISPLAY_TYPE_VERTICAL_LAYOUT, null).ContentGroups);
            }
        }

        [Fact]
        public void ContentGroupsMakeFieldsFromTheirQueries()
        {
            using (TestRepository repository = new TestRepository())
            {
                ICCFWork schema = RepositoryQueries.Schema(repository.Connection);
                // Fields of all queries: one per property name, the first class's.
                ContentGroup group = new ContentGroup();
                // Two queries, one each for Folder and Document.
                group.Queries = new List<ECQuery> { QueryHelper.CreateQuery(schema, false, true, "Folder"), QueryHelper.CreateQuery(schema, false, true, "Document") };
                // GenerateFieldsFromQuery throws NotSupportedException when the group holds more
                // than one query, so the all-queries form is needed.
                Assert.Throws<NotSupportedException>(() => group.GenerateFieldsFromQuery());
                group.GenerateFieldsFromAllQueriesAndClasses();
                // Folder's properties come first in its own order; Document adds only the names
                // not seen yet. Without the provider's label handling, Name is not moved first
                // here.
                Assert.Equal(new[] { "GlobalId", "Name", "Created", "Modified", "IsHidden", "FileName", "FileSize", "IsReadOnly", "Description" },
                    group.FieldDisplayInfos.Select(field => field.Name));

                // One query of several classes: the properties they share; no common label
                // property, so an instance label field comes first.
                ContentGroup equipment = new ContentGroup();
                // With one query over two classes, GenerateFieldsFromQuery keeps only the
                // properties both classes have, so Pump's FlowRate is dropped.
                equipment.Queries = new List<ECQuery> { QueryHelper.CreateQuery(schema, false, true, "Pump", "Valve") };
                equipment.GenerateFieldsFromQuery();
                Assert.Equal(new[] { "Tag", "Description", "Rating", "Weight", "Installed" }, equipment.FieldDisplayInfos.Select(field => field.Name));
                // There is no label property shared by both classes, so an instance label field is
                // inserted at index 0.
                equipment.ApplyDefaultInstanceLabelHandling();
                Assert.True(equipment.FieldDisplayInfos[0].IsInstanceLabelField);

                // Selected properties give fields in the comparer's order, image and custom fields go first.
                ContentGroup selected = new ContentGroup();
                // The selected properties are Weight and then Tag, yet the fields come out as Tag
                // and then Weight, so the selection order does not decide the field order.
                ECQuery query = QueryHelper.CreateQuery(schema, false, false, "Pump");
                QueryHelper.SelectProperties(query, "Weight", "Tag");
                selected.Queries = new List<ECQuery> { query };
                selected.GenerateFieldsFromQuery();
                Assert.Equal(new[] { "Tag", "Weight" }, selected.FieldDisplayInfos.Select(field => field.Name));
                // The second image field replaces the first: only Picture remains, ahead of the
                // property fields.
                selected.AddImageField("Icon");
                selected.AddImageField("Picture");
                Assert.Equal(new[] { "Picture", "Tag", "Weight" }, selected.FieldDisplayInfos.Select(field => field.Name));

                // A custom field computes its value with the delegate. For pump e-p101 the
                // delegate joins Tag and Rating with a slash, giving "P-101/5".
                FieldDisplayInfo custom = FieldDisplayInfo.CreateCustomField("TagAndRating", "Tag and rating",
                    (field, instance) => instance["Tag"].StringValue + "/" + instance["Rating"].StringValue);
                Assert.Equal("P-101/5", custom.GetCustomFieldValue(RepositoryQueries.Load(repository.Connection, "Pump", "e-p101")));
            }
        }

        [Fact]
        public void AValueListOffersTheValuesOfAQuery()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ICCLan pump = PresentationSupport.Class(connection, "Pump");
                // The field is built from the Rating property of Pump, the class that receives the
                // value list.
                FieldDisplayInfo rating = new FieldDisplayInfo(pump["Rating"]);
                // The query is on Equipment, and its results include the Pump and Valve instances,
                // as the four tags below show.
                ECQuery query = QueryHelper.CreateQuery(RepositoryQueries.Schema(connection), true, false, "Equipment");
                QueryHelper.SelectProperties(query, "Rating", "Tag");

                // The value list is stored in the field's custom attributes under
                // "StandardValues".
                ValueListsModifier.SetValueList(connection, rating, query);

                // ValueMap is an array with one struct per query result, each holding
                // DisplayString and Value.
                IECArrayValue values = (IECArrayValue)((ICCLInstance)rating.CustomAttributes["StandardValues"])["ValueMap"];
                Assert.Equal(4, values.Count);
                List<string> tags = Enumerable.Range(0, 4).Select(i => ((IECStructValue)values[i])["DisplayString"].StringValue).ToList();
                // The order of the entries is not asserted, so the tags are sorted before they are
                // compared.
                Assert.Equal(new[] { "E-301", "P-101", "P-102", "V-201" }, tags.OrderBy(tag => tag));
                int index = tags.IndexOf("P-101");
                // An entry's Value is its index in the map, not the rating. The entry for P-101
                // holds its own position.
                Assert.Equal(index, ((IECStructValue)values[index])["Value"].NativeValue);
                // A fifth entry does not exist, and reading it throws IndexOutOfRangeException.
                Assert.Throws<IndexOutOfRangeException>(() => ((IECStructValue)values[4])["DisplayString"].StringValue);
            }
        }

        [Fact]
        public void ARelationshipModifierFieldOffersTheRelatableInstances()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                // The query covers Pump only, so V-201 and E-301 are never offered.
                ECQuery query = QueryHelper.CreateQuery(RepositoryQueries.Schema(connection), false, true, "Pump");

                // The accessor is a relationship path, DocumentDescribesEquipment.Tag, in EC
                // expression syntax, which SetRelationshipModifierField requires.
                FieldDisplayInfo optional = new FieldDisplayInfo("Describes", "Describes", true, false, "DocumentDescribesEquipment.Tag",
                    PresentationConstants.ACCESSORSYNTAX_ECEXPRESSION, typeof(int));
                // Passing false puts a "(No Value)" entry first. Only the entries after it are
                // sorted before the compare.
                RelationshipModifierField.SetRelationshipModifierField(connection, optional, query, false);
                Assert.True(optional.RelationshipModifier);
                Assert.Equal(new[] { "(No Value)", "P-101", "P-102" }, DisplayStrings(optional).Take(1).Concat(DisplayStrings(optional).Skip(1).OrderBy(tag => tag)));

                FieldDisplayInfo required = new FieldDisplayInfo("Describes", "Describes", true, false, "DocumentDescribesEquipment.Tag",
                    PresentationConstants.ACCESSORSYNTAX_ECEXPRESSION, typeof(int));
                // With the default argument there is no "(No Value)" entry, just the two pumps.
                RelationshipModifierField.SetRelationshipModifierField(connection, required, query);
                Assert.Equal(new[] { "P-101", "P-102" }, DisplayStrings(required).OrderBy(tag => tag));

                // An accessor syntax other than EC expression is rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => RelationshipModifierField.SetRelationshipModifierField(connection,
                    new FieldDisplayInfo("Plain", "Plain", true, false, "Tag", "Other", typeof(int)), query));
            }
        }

        /// <summary>
        /// DisplayStrings reads the value map from the attribute names that
        /// RelationshipModifierField defines and returns the display strings in the order they are
        /// stored.
        /// </summary>
        private static List<string> DisplayStrings(FieldDisplayInfo field)
        {
            IECArrayValue values = (IECArrayValue)((ICCLInstance)field.CustomAttributes[RelationshipModifierField.STANDARDVALUEDATA_ATTRIBUTE_NAME])[RelationshipModifierField.VALUEMAP_CLASS_NAME];
            return Enumerable.Range(0, values.Count).Select(i => ((IECStructValue)values[i])["DisplayString"].StringValue).ToList();
        }
    }
}
