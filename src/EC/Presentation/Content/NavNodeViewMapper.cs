/*
 * Maps navigation nodes into a DataSet as an IElementToDatasetMapper: one row per NavNode goes
 * into a table named after the content group. It does nothing for other elements, other content
 * groups or null arguments.
 */
using System;
using System.Data;
using RENRALIO.ECSystem.Repository;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.EC.Presentation.View;

namespace RENRALIO.EC.Presentation.Content
{
    public class NavNodeViewMapper : IElementToDatasetMapper
    {
        public NavNodeViewMapper()
        { }
        #region IElementToDatasetMapper Members

        public void AddElementToDataset(RepositoryConnection connection, ContentGroup contentGroup, object element, DataSet dataSet)
        {
            if(contentGroup == null)
                return;

            if(dataSet == null)
                return;

            NavNode node = element as NavNode;

            // Only the named navigation content group is handled; the connection argument is not
            // used.
            if("RENRALIO.EC.Presentation:NavNodeContentGroup" == contentGroup.Name && node != null)
            {
                AddNavNodeToDataset(contentGroup, node, dataSet);
            }       
        }

        private static void AddNavNodeToDataset(ContentGroup contentGroup, NavNode node, DataSet dataSet)
        {
            DataTable result = null;
            // The table is created with typed columns on the first node and reused for later ones,
            // so its columns come from the first call's field infos.
            if (!dataSet.Tables.Contains(contentGroup.Name + "_TABLE"))
            {
                result = new DataTable(contentGroup.Name + "_TABLE");
                ContentServicePageableContainer.AddColumnsByFieldInfo(result, contentGroup.FieldDisplayInfos);
                dataSet.Tables.Add(result);
            }
            else
                result = dataSet.Tables[contentGroup.Name + "_TABLE"];

            DataRow row = result.NewRow();

            // the idea is that if we want to encapsulate these fields in a many to many, that is where this code should go
            foreach (FieldDisplayInfo fdi in contentGroup.FieldDisplayInfos)
                row[fdi.Name] = GetFieldValue(fdi.Name, node);

            result.Rows.Add(row);
        }

        /// <summary>
        /// Field names other than the three below give null; the NavNode column holds the node
        /// object itself.
        /// </summary>
        private static object GetFieldValue(string fieldName, NavNode node)
        {
            switch (fieldName)
            {
                case "Name":
                    return node.Label;

                case "NavNode":
                    return node;
                    
                case "ImageField":
                    return node.CollapsedImageID;

                default:
                    return null;
            }
        }

        #endregion
    }
}
