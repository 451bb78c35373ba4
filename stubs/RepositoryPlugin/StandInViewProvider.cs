// Part of the stand-in repository plug-in: the views of the contents of a selection of a repository.
using System.Collections.Generic;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.EC.Plugin;
using RENRALIO.EC.Presentation;
using RENRALIO.EC.Presentation.View;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace StandInRepository
{
    /// <summary>
    /// The view provider of the stand-in plug-in. The view of a selection has a content group for
    /// each class among the contents of the selection (see <see cref="StandInContentProvider"/>),
    /// in the order the classes first appear: a grid whose query searches the class and whose
    /// fields come from the class's properties, the instance label first.
    /// </summary>
    [ECExtension]
    public class StandInViewProvider : ViewProvider
    {
        /// <summary>
        /// The start of the names of the content groups, which the class name ends.
        /// </summary>
        private const string ContentGroupNamePrefix = "StandInRepository:";

        /// <summary>
        /// Returns the identifier of the stand-in plug-in.
        /// </summary>
        public override ECPluginIdentifier GetECPluginIdentifier(ECSession session)
        {
            return StandInPlugin.GetIdentifier();
        }

        /// <summary>
        /// Adds the content groups of the classes among the contents of the selection to the
        /// view; adds nothing for a connection of another plug-in.
        /// </summary>
        public override void GetView(RepositoryConnection connection, ECView ecView, IAUISelectionControl selectionControl,
            string[] requiredFields, string preferredDisplayType, IExtendedParameters extendedParameters)
        {
            RepositoryHierarchy hierarchy;
            if (!RepositoryHierarchy.TryCreate(connection, out hierarchy))
            {
                return;
            }

            List<ICCLan> classes = new List<ICCLan>();
            lock (hierarchy.Store)
            {
                foreach (StoredInstance stored in hierarchy.GetContents(selectionControl))
                {
                    ICCLan ccLan = stored.Instance.ClassDefinition;
                    if (!classes.Exists(delegate(ICCLan listed) { return CCLanHelper.AreEqual(listed, ccLan); }))
                    {
                        classes.Add(ccLan);
                    }
                }
            }

            if (ecView.ContentGroups == null)
            {
                ecView.ContentGroups = new List<ContentGroup>();
            }
            foreach (ICCLan ccLan in classes)
            {
                ECQuery query = new ECQuery(new ICCLan[] { ccLan });
                query.SelectClause.SelectAllProperties = true;

                ContentGroup contentGroup = new ContentGroup();
                contentGroup.Name = ContentGroupNamePrefix + ccLan.Name;
                contentGroup.Label = ccLan.DisplayLabel;
                contentGroup.DisplayType = PresentationConstants.DISPLAY_TYPE_FLEXIBLEGRID;
                contentGroup.Queries = new List<ECQuery> { query };
                contentGroup.GenerateFieldsFromQuery();
                contentGroup.ApplyDefaultInstanceLabelHandling();
                ecView.ContentGroups.Add(contentGroup);
            }
        }
    }
}
