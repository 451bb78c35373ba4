using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Standards;

namespace RENRALIO.EC.Presentation.View
{
	/// <summary>
	/// Class scoping around collections that have a similar context.
	/// </summary>
	[DataContract]
	public class ContentGroup
	{
        /// <summary>
        /// The queries one for each ContentClass used in this navigator session.
        /// </summary>
        [DataMember]
        private List<ECQuery> m_queries;

        /// <summary>
        /// The fields that can be displayed on table view
        /// </summary>
        [DataMember]
        private List<FieldDisplayInfo> m_fieldDispInfos;

        /// <summary>
        /// The custom attributes[serializable]
        /// </summary>
        [DataMember]
        private Hashtable m_customAttributes =  new Hashtable();

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentGroup"/> class.
        /// </summary>
        public ContentGroup()
		{
		}

        /// <summary>
        /// Gets or sets the queries.
        /// </summary>
        /// <value>The queries.</value>
        public List<ECQuery> Queries
		{
			set 
			{
				m_queries = value;
			}
			get 
			{
				return m_queries;
			}
		}

		/// <summary>
		/// Gets or sets the name of this ContentGroup.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			set 
			{
				m_name = value;
			}
			get 
			{
				return m_name;
			}
		}

        /// <summary>
        /// Gets or sets the label of this ContentGroup.
        /// </summary>
        /// <value>The label.</value>
        public string Label
        {
            set
            {
                m_label = value;
            }
            get
            {
                return m_label;
            }
        }

        /// <summary>
        /// The name of this ContentGroup.
        /// </summary>
        [DataMember]
        private string m_name = null;

        /// <summary>
        /// The label of this ContentGroup.
        /// </summary>
        [DataMember]
        private string m_label = null;

		/// <summary>
		/// List of content groups at lower levels.
		/// </summary>
        [DataMember]
        private List<ContentGroup> m_contentGroups;
        /// <summary>
        /// Gets or sets the content groups.
        /// </summary>
        /// <value>The content groups.</value>
        public List<ContentGroup> ContentGroups
		{
			set 
			{
				m_contentGroups = value;
			}
			get 
			{
				return m_contentGroups;
			}
		}

        /// <summary>
        /// Value that indicates what type of display is preferred for this ContentGroup
        /// </summary>
        [DataMember]
        string m_displayType;
        /// <summary>
        /// Gets or sets the type of the display.
        /// </summary>
        /// <value>The type of the display.</value>
        public string DisplayType
        {
            set { m_displayType = value; }
            get { return m_displayType; }
        }

        /// <summary>
        /// Gets or sets the field disp infos.
        /// </summary>
        /// <value>The field disp infos.</value>
        public List<FieldDisplayInfo> FieldDisplayInfos
        {
            set { m_fieldDispInfos = value; }
            get { return m_fieldDispInfos; }
        }

        /// <summary>
        /// Gets the custom attributes.
        /// </summary>
        /// <value>The custom attributes.</value>
        public Hashtable CustomAttributes
        {
            get { return m_customAttributes; }
        }

        /// <summary>
        /// This method uses the selected properties from the first query to create a set of field display infos.
        /// </summary>
        public void GenerateFieldsFromQuery()
        {
            // Exactly one query regenerates the fields from it and replaces any fields already set
            // on this group. A null or empty list throws, and so do two or more queries.
            if (m_queries != null && m_queries.Count == 1)
            {
                // Read Only content group. fields come from query - overriding any values put on to content group
                GenerateFieldDisplayInfos(true);
            }
            else if (m_queries == null || m_queries.Count == 0)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new System.NotSupportedException("The GenerateFieldsFromQuery method requires a query in the Queries property to generate Fields  for the ECQuery. No ECQuery was found in ContentGroup.Queries"));
            }
            else if (m_queries.Count > 1)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new System.NotSupportedException("The GenerateFieldsFromQuery method requires only one query in the Queries property to generate Fields for the ECQuery. Multiple ECQueries were found in ContentGroup.Queries"));
            }
        }

        /// <summary>
        /// This method uses the selected properties from all of the queries and their search classes to create a set of field display infos.
        /// </summary>
        public void GenerateFieldsFromAllQueriesAndClasses()
        {
            // Needs at least one query. Unlike the single-query path, any number of queries is
            // accepted.
            if (m_queries == null || m_queries.Count == 0)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply( new System.NotSupportedException("The GenerateFieldsFromAllQueriesAndClasses method requires a query in the Queries property to generate Fields. No ECQuery was found in ContentGroup.Queries"));
            }
            GenerateFieldDisplayInfos(false); // not just the first query
        }

        /// <summary>
        /// Replaces the field list with a new one every time, so fields added earlier by hand are
        /// dropped. In the single-query mode only Queries[0] is read, and properties that share a
        /// name are not merged across classes.
        /// </summary>
        private void GenerateFieldDisplayInfos(bool firstQueryOnly)
        {
            m_fieldDispInfos = new List<FieldDisplayInfo>();
            List<ECQuery> queriesToExamine = new List<ECQuery>();
            if (firstQueryOnly)
                queriesToExamine.Add(Queries[0]);
            else
                queriesToExamine = Queries;

            foreach (ECQuery q in queriesToExamine)
            {
                List<IECProperty> properties = new List<IECProperty>();
                // When all properties are selected, the list comes from the classes. In the
                // single-query mode it holds only the properties the classes have in common;
                // otherwise it holds all of them.
                if (q.SelectClause.SelectAllProperties)
                {
                    // if this is just the first query, we can assume that all results from all queries share these properties in common
                    if (firstQueryOnly)
                    {
                        properties = CCLanHelper.GetCommonProperties(q.Classes);
                    }
                    else // otherwise our content group might have multiple queries
                    {
                        properties = CCLanHelper.GetProperties(q.Classes);
                    }
                }
                else
                {
                    // Explicitly selected properties are sorted with ECPropertyComparer, so the
                    // column order follows that comparer and not the order of selection.
                    properties.AddRange(q.SelectClause.SelectedProperties);
                    properties.Sort(new ECPropertyComparer());
                }

                // Top-level properties get no prefix and no label, so their accessor is just the
                // property name.
                GenerateFieldDisplayInfosFromProperties(q.Classes, properties.GetEnumerator(), null, null, !firstQueryOnly);

                // Pick out Related Instance queries, that need their properties re-examined.
                foreach (RelatedInstanceSelectCriteria subRelatedSelect in q.SelectClause.SelectedRelatedInstances)
                {
                    // The related class specifier text becomes the accessor prefix, and the
                    // relationship class name becomes the label prefix for the nested columns.
                    string newPrefix = subRelatedSelect.RelatedClassSpecifier.ToString();
                    string newLabel = subRelatedSelect.RelatedClassSpecifier.RelationshipClass.Name;
                    AddFieldsFromRelatedInstanceSelectCriteria(subRelatedSelect, newPrefix, newLabel, !firstQueryOnly);
                }
            }
        }

        /// <summary>
        /// Walks related-instance selections recursively. Each level adds its specifier to the
        /// accessor prefix and its relationship name to the label. The recursion ends when a
        /// selection has no nested related instances.
        /// </summary>
        private void AddFieldsFromRelatedInstanceSelectCriteria(
            RelatedInstanceSelectCriteria relatedSelect, string prefix, string label, bool oneFieldPerPropertyName)
        {
            // A non-empty prefix gets a trailing "." here, so the property name can be appended
            // directly. For example, prefix "R" and property "Name" give "R.Name".
            StandardizePrefix(ref prefix);

            IEnumerator propEnum = null;
            if (relatedSelect.SelectAllProperties)
            {
                propEnum = relatedSelect.RelatedClassSpecifier.RelatedClass.GetEnumerator();
            }
            else
            {
                propEnum = relatedSelect.SelectedProperties.GetEnumerator();
            }
            if (propEnum != null)
            {
                // Related properties are passed with no class list, so the class-name gathering in
                // AddPropertyToFields records only the property's own class.
                GenerateFieldDisplayInfosFromProperties(null, propEnum, prefix, label, oneFieldPerPropertyName);
            }

            // Pick out Related Instance queries, that need their properties re-examined.
            foreach (RelatedInstanceSelectCriteria subRelatedSelect in relatedSelect.SelectedRelatedInstances)
            {
                // The prefix already ends with "." at this point. The label does not, so the
                // relationship names are joined with no separator.
                string newPrefix = prefix + subRelatedSelect.RelatedClassSpecifier.ToString();
                string newLabel = label + subRelatedSelect.RelatedClassSpecifier.RelationshipClass.Name;
                AddFieldsFromRelatedInstanceSelectCriteria(subRelatedSelect, newPrefix, newLabel, oneFieldPerPropertyName);
            }
        }

        private void GenerateFieldDisplayInfosFromProperties(
            IEnumerable<ICCLan> classes,
            IEnumerator propEnum,
            string prefix,
            string label,
            bool oneFieldPerPropertyName)
        {
            if (propEnum == null)
                return;

            // Any element that is not an IECProperty becomes null and is skipped by
            // AddPropertyToFields.
            while (propEnum.MoveNext())
            {
                IECProperty property = propEnum.Current as IECProperty;

                AddPropertyToFields(classes, property, prefix, label, oneFieldPerPropertyName, FieldDisplayInfos);
            }            
        }

        /// <summary>
        /// Adds a property to a list of field display infos
        /// </summary>
        /// <param name="classes">The EC classes to search to find other properties with the same name.</param>
        /// <param name="property">The property to add.</param>
        /// <param name="oneFieldPerPropertyName">if set to <c>true</c> [one field per property name].</param>
        /// <param name="fields">The fields to add to.</param>
        /// <returns>The FieldDisplayInfo that was added, or an existing fields that represents the added property</returns>
        public static FieldDisplayInfo AddPropertyToFields(
            IEnumerable<ICCLan> classes, IECProperty property, bool oneFieldPerPropertyName, IList<FieldDisplayInfo> fields)
        {
            return AddPropertyToFields(classes, property, null, null, oneFieldPerPropertyName, fields);
        }

        /// <summary>
        /// Returns the field that stands for this property. That is either a new one, or an
        /// existing field with the same display label. It returns null when the property is null,
        /// or when an existing field already has the same encoded name and oneFieldPerPropertyName
        /// is set.
        /// </summary>
        private static FieldDisplayInfo AddPropertyToFields(
            IEnumerable<ICCLan> classes,
            IECProperty property,
            string prefix,
            string label,
            bool oneFieldPerPropertyName,
            IList<FieldDisplayInfo> fields)
        {
            if (property == null) { return null; }

            FieldDisplayInfo newField = null;
            // The accessor keeps the raw prefix and property name. Only the field Name is encoded
            // into a valid name below, so the duplicate-name check compares an encoded name
            // against the raw accessors.
            string propertyAccessor = prefix + property.Name;
            string displayLabel = string.Empty;
            if (string.IsNullOrEmpty(label))
            {
                displayLabel = property.DisplayLabel;
            }
            else
            {
                // A label such as "Rel" and a property label "Size" give the column label
                // "Rel.Size".
                displayLabel = label + "." + property.DisplayLabel;
            }

            string name = propertyAccessor;
            ECNameValidation.EncodeToValidName(ref name);

            // only generate fields based on the first time we see properties with the same name.
            // This will be all simple (polymorphic) references to get the common properties.
            if (!(oneFieldPerPropertyName && (FindFieldByPropertyName(name, fields) != null)))
            {
                // create column/property display info if this property has not already been included
                bool specialHandlingNeeded = false;
                // Columns with the same display label are shared across classes. Each class gets
                // its own entry in FieldDisplayInfoTable under that column.
                newField = FindFieldByLabel(displayLabel, fields);
                List<string> classNames = new List<string>();
                classNames.Add(property.ClassDefinition.Name);
                if (classes != null)
                {
                    foreach (ICCLan cclass in classes)
                    {
                        // gather class names to handle cases where labels may have same name, but not equal
                        IECProperty prop = cclass[property.Name];
                        // Only classes whose property of the same name is equal to this one are
                        // added to the column. A property that shares a name but differs keeps its
                        // class out of it.
                        if ((prop != null) && CCLanHelper.AreEqual(prop, property))
                        {
                            if (!classNames.Contains(cclass.Name))
                            {
                                classNames.Add(cclass.Name);
                            }

                            // check if we already found one of these, and need to force making another one
                            if ((newField != null) && newField.FieldDisplayInfoTable.ContainsKey(cclass.Name))
                            {
                                // The matched column already has an entry for this class. Sharing
                                // it would overwrite that entry, so a separate column is created
                                // with the same label.
                                specialHandlingNeeded = true;
                            }
                        }
                    }
                }
                // A column is created only when no column has this label, or when sharing one
                // would clash for a class.
                if ((newField == null) || specialHandlingNeeded)
                {
                    newField = new FieldDisplayInfo(property, name, displayLabel, propertyAccessor);
                    fields.Add(newField);
                }

                // place all class names if they do not already exist in the default field
                foreach (string className in classNames)
                {
                    // Existing class entries are kept. Each new sub-field reads the plain property
                    // name, without the prefix, through an ECExpression accessor.
                    if (!newField.FieldDisplayInfoTable.ContainsKey(className))
                    {
                        FieldDisplayInfo subField = new FieldDisplayInfo();
                        subField.PropertyAccessor = property.Name;
                        subField.PropertyAccessorSyntax = PresentationConstants.ACCESSORSYNTAX_ECEXPRESSION;
                        newField.FieldDisplayInfoTable.Add(className, subField);
                    }
                }
            }
            return newField;
        }

        /// <summary>
        /// If the ContentGroup Navigator query queries for one search class, look to see if it has an instance label, 
        /// or a property named "Name", and use that as the InstanceLabel field.
        /// If no InstancLabel that meets those critieria can be found, default to the Name field.
        /// </summary>
        public void ApplyDefaultInstanceLabelHandling ()
        {
            // Reads SearchClasses[0] below, so an empty search class list is rejected here
            // together with a missing query.
            if (Queries == null || Queries.Count == 0 || Queries[0].SearchClasses.Count == 0)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new System.NotSupportedException("The ApplyDefaultInstanceLabelHandling method requires a query in the Queries property to generate Fields  for the ECQuery. No ECQuery was found in ContentGroup.Queries"));
            }
            if (m_queries.Count > 1)
            {
                throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new System.NotSupportedException("The ApplyDefaultInstanceLabelHandling method requires only one query in the Queries property to generate Fields for the ECQuery. Multiple ECQueries were found in ContentGroup.Queries"));
            }

            // The class's own label property is used only for a single, non-polymorphic class.
            // Every other case gets the generic instance label column.
            if (IsHomogeneous() && !Queries[0].SearchClasses[0].IsPolymorphic)
            {
                // we have only one class we are querying for.
                string labelPropertyName = InstanceLabel.GetPropertyName(Queries[0].SearchClasses[0].Class);
                // When no label property exists, no column is added at all.
                if (labelPropertyName != null)
                {
                    FieldDisplayInfo instanceLabelProp = FindFieldByPropertyName(labelPropertyName, FieldDisplayInfos);
                    if (instanceLabelProp != null)
                    {
                        // A visible matching field is moved to the first position instead of being
                        // duplicated. A hidden one leaves the hidden field in place and adds an
                        // instance label column that borrows its label.
                        if (instanceLabelProp.Visible)
                        {
                            // Our instance label property is already one of the fields. Make it the first column!
                            FieldDisplayInfos.Remove(instanceLabelProp);
                            FieldDisplayInfos.Insert(0, instanceLabelProp);
                        }
                        else
                        {
                            // found a property for the instance label, but it is not a displayed column
                            AddInstanceLabelField(instanceLabelProp.Label);
                        }
                    }
                    else
                    {
                        // add an instance label property manually, but figure out the label
                        AddInstanceLabelField(Queries[0].SearchClasses[0].Class[labelPropertyName].DisplayLabel);
                    }
                }
            }
            else
            {
                // Multiple classes. Can't find a standard Instance Label property to use. Just create one.
                AddInstanceLabelField();
            }

        }


        /// <summary>
        /// Adds the instance label field.
        /// </summary>
        public FieldDisplayInfo AddInstanceLabelField()
        {
            return AddInstanceLabelField(null);
        }

        /// <summary>
        /// Adds the instance label field.
        /// </summary>
        /// <param name="label">The label.</param>
        public FieldDisplayInfo AddInstanceLabelField(string label)
        {
            // clear out any previous instance label definitions
            this.RemoveInstanceLabelFields();

            // create our FieldDisplayInfo
            FieldDisplayInfo node = FieldDisplayInfo.CreateInstanceLabelField();
            if (FieldDisplayInfos == null)
            {
                FieldDisplayInfos = new List<FieldDisplayInfo>();
                FieldDisplayInfos.Add(node);
            }
            else
            {
                this.FieldDisplayInfos.Insert(0, node);
            }

            // A null label keeps the localized default set by CreateInstanceLabelField.
            if (label != null)
            {
                node.Label = label;
            }
            return node;
        }

        /// <summary>
        /// Adds the image field.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        public FieldDisplayInfo AddImageField(string fieldName)
        {
            // clear out any previous image fields
            this.RemoveImageFields();

            FieldDisplayInfo node = FieldDisplayInfo.CreateImageField(fieldName);
            this.FieldDisplayInfos.Insert(0, node);

            return node;
        }
        
        /// <summary>
        /// Removes the instance label fields.
        /// </summary>
        public void RemoveInstanceLabelFields()
        {
            if (this.FieldDisplayInfos == null)
                return;

            for (int i = 0; i < FieldDisplayInfos.Count; i++)
            {
                if (FieldDisplayInfos[i].IsInstanceLabelField)
                {
                    // The index is stepped back after a removal so the element that moved into
                    // this slot is still checked.
                    FieldDisplayInfos.RemoveAt(i);
                    i--;
                }
            }
        }
        /// <summary>
        /// Removes the image fields.
        /// </summary>
        public void RemoveImageFields()
        {
            // Unlike RemoveInstanceLabelFields, there is no null check, so a null field list
            // throws here.
            for (int i = 0; i < FieldDisplayInfos.Count; i++)
            {
                if (FieldDisplayInfos[i].IsImageField)
                {
                    FieldDisplayInfos.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// A null prefix becomes empty and an empty prefix is left unchanged. Any other prefix gets
        /// the separator appended.
        /// </summary>
        static void StandardizePrefix(ref string prefix)
        {
            if (prefix == null)
                prefix = "";
            else if (prefix.Length > 0)
                prefix = prefix + NAME_SEPARATOR_TOKEN;
        }

        const string NAME_SEPARATOR_TOKEN = ".";

        #region Static Helpers

        /// <summary>
        /// Finds the field by property name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="fields">The fields.</param>
        public static FieldDisplayInfo FindFieldByPropertyName(string name, IList<FieldDisplayInfo> fields)
        {
            // Compares against PropertyAccessor with an ordinal, case-sensitive match and returns
            // the first hit. Throws when the list is null.
            foreach (FieldDisplayInfo field in fields)
            {
                if (field.PropertyAccessor == name)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the field by label.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="fields">The fields to search in.</param>
        public static FieldDisplayInfo FindFieldByLabel(string label, IList<FieldDisplayInfo> fields)
        {
            // Exact, case-sensitive label match; the first hit wins.
            foreach (FieldDisplayInfo field in fields)
            {
                if (field.Label == label)
                {
                    return field;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Determines whether all of the selection classes in the navigator query are the same class
        /// </summary>
        /// <returns>
        ///     <c>true</c> if the navigator has homogenous query result Classes; otherwise, <c>false</c>.
        /// </returns>
        private bool IsHomogeneous()
        {
            // Compares every class with the first one. No classes, or just one, counts as
            // homogeneous.
            IEnumerator<ICCLan> searchClass = Queries[0].Classes.GetEnumerator();
            if (searchClass.MoveNext())
            {
                ICCLan currentClass = searchClass.Current;
                while (searchClass.MoveNext())
                {
                    ICCLan otherClass = searchClass.Current;
                    if (!CCLanHelper.AreEqual(currentClass, otherClass))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has relational based fields.
        /// </summary>
        public bool HasRelatedFields
        {
            get
            {
                if (FieldDisplayInfos == null || FieldDisplayInfos.Count == 0)
                    return false;

                foreach (FieldDisplayInfo field in FieldDisplayInfos)
                {
                    // A field counts only when its accessor uses ECExpression syntax and that
                    // accessor names a relationship path.
                    if (field.IsECExpressionPropertyAccessor && RENRALIO.CCLObj.Instance.CCLRelationshipUtility.IsRelationshipAccessor(field.PropertyAccessor))
                    {
                        return true;
                    }
                }
                return false;
            }

        }

    }
}
