/*
 * Builds the fixed view used to show navigation nodes: one content group displayed as a flexible
 * list, named with CONTENTGROUP_NAVNODES, holding three fields in order, namely the NavNode
 * itself, its image moniker and its name. BuildNavNodeView places that group in a view the caller
 * passes in.
 */
using System.Collections.Generic;


using RENRALIO.ECSystem.Session;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.EC.Presentation.View;
using RENRALIO.Exceptions;
using RENRALIO.Collections;

namespace RENRALIO.EC.Presentation.View
{
    public static class ECViewHelper
    {
        public static ContentGroup BuildNavNodeContentGroup(ECSession session, IExtendedParameters extendedParameters)
        {
            ContentGroup contentGroup = new ContentGroup();

            contentGroup.Name = PresentationConstants.CONTENTGROUP_NAVNODES;
            contentGroup.DisplayType = PresentationConstants.DISPLAY_TYPE_FLEXIBLELIST;
            contentGroup.FieldDisplayInfos = new List<FieldDisplayInfo>();

            FieldDisplayInfo navNodeField = new FieldDisplayInfo(PresentationConstants.FIELD_NODE, PresentationConstants.FIELD_NODE,
                         false, true, null, null, typeof(NavNode));

            FieldDisplayInfo imageField = new FieldDisplayInfo(PresentationConstants.FIELD_IMAGEMONIKER, PresentationConstants.FIELD_IMAGEMONIKER,
                         false, true, null, null, typeof(string));

            imageField.CustomAttributes[PresentationConstants.FIELDATTRIBUTE_IMAGEMONIKER] = "true";

            // The name field's label comes from the localized string resources in the session's UI
            // culture, so session must not be null here.
            FieldDisplayInfo nameField = new FieldDisplayInfo(PresentationConstants.FIELD_NAME, Resources.LocalizedStrings.GetString(PresentationConstants.LSID_FIELDLABEL_NAME, session.UICulture),
                         true, true, null, null, typeof(string));

            contentGroup.FieldDisplayInfos.Add(navNodeField);
            contentGroup.FieldDisplayInfos.Add(imageField);
            contentGroup.FieldDisplayInfos.Add(nameField);

            return contentGroup;
        }
        
        #region BuildView

        /// <summary>
        /// Overwrites Id, Label and Description and replaces ContentGroups with a new list, so any
        /// groups the view held before are dropped; view must not be null.
        /// </summary>
        public static void BuildNavNodeView(ECSession session, ECView view, IExtendedParameters extendedParameters)
        {
            view.Label = "";
            view.Description = "";
            view.Id = "RENRALIO.EC.Presentation:NavNodeView";
            view.ContentGroups = new List<ContentGroup>();

            view.ContentGroups.Add(BuildNavNodeContentGroup(session, extendedParameters));

        }

        #endregion
    }
}
#pragma warning restore 1591
