// Part of the stand-in repository plug-in: a repository folder, loaded on open and written back on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.Exceptions;
using RENRALIO.Serialization;

namespace StandInRepository
{
    /// <summary>
    /// A repository: a folder holding schema.xml (its schemas, written by the schema model
    /// itself), instances.xml (its instances and relationships with their values by access
    /// string, the locks and the tracked changes) and files/ (the backing files of its documents).
    /// One store is shared by every connection open to the folder in this process; it is kept in
    /// the extended data of those connections.
    /// </summary>
    internal class RepositoryStore : NamedValueAccessor<RepositoryStore, RepositoryStore>
    {
        #region Fields

        private const string SchemaFileName = "schema.xml";
        private const string InstancesFileName = "instances.xml";
        private const string FilesFolderName = "files";

        private const string ElementSchemas = "Schemas";
        private const string ElementRepository = "Repository";
        private const string ElementInstance = "Instance";
        private const string ElementRelationship = "Relationship";
        private const string ElementValue = "Value";
        private const string AttributeSchema = "schema";
        private const string AttributeClass = "class";
        private const string AttributeId = "id";
        private const string AttributeName = "name";
        private const string AttributeNull = "null";
        private const string AttributeFile = "file";
        private const string AttributeLockedBy = "lockedBy";
        private const string AttributeLock = "lock";
        private const string AttributeChange = "change";
        private const string AttributeTracking = "tracking";
        private const string AttributeSource = "source";
        private const string AttributeTarget = "target";
        private const string TrackingSuspended = "suspended";

        private static readonly Dictionary<string, RepositoryStore> s_openStores = new Dictionary<string, RepositoryStore>();

        private readonly string m_location;
        private int m_openCount;
        private List<ICCFWork> m_schemas = new List<ICCFWork>();
        private List<StoredInstance> m_instances = new List<StoredInstance>();
        private List<StoredRelationship> m_relationships = new List<StoredRelationship>();

        #endregion

        #region Opening and creating

        private RepositoryStore(string location)
        {
            m_location = location;
        }

        /// <summary>
        /// Returns the full path of a location, without a trailing separator.
        /// </summary>
        internal static string GetFullPath(string location)
        {
            return Path.GetFullPath(location).TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Tells whether the folder holds a repository.
        /// </summary>
        internal static bool IsRepository(string location)
        {
            return File.Exists(Path.Combine(location, SchemaFileName));
        }

        /// <summary>
        /// Opens the repository of the folder: the store already open in this process, or else the
        /// store loaded from the folder. Each call must be matched by a call to
        /// <see cref="Release"/>.
        /// </summary>
        /// <exception cref="ResourceNotExistException">The folder holds no repository.</exception>
        internal static RepositoryStore Open(string location)
        {
            string fullPath = GetFullPath(location);
            lock (s_openStores)
            {
                RepositoryStore store;
                if (!s_openStores.TryGetValue(fullPath, out store))
                {
                    if (!IsRepository(fullPath))
                    {
                        throw ThrowingPolicy.Apply(new ResourceNotExistException("The folder '" + fullPath + "' does not hold a repository."));
                    }
                    store = new RepositoryStore(fullPath);
                    store.Load();
                    s_openStores.Add(fullPath, store);
                }
                store.m_openCount++;
                return store;
            }
        }

        /// <summary>
        /// Releases the store for one connection; the last release forgets it, so that the next
        /// open loads the folder again.
        /// </summary>
        internal void Release()
        {
            lock (s_openStores)
            {
                m_openCount--;
                if (m_openCount == 0)
                {
                    s_openStores.Remove(m_location);
                }
            }
        }

        /// <summary>
        /// Creates a repository without instances in the folder, with the given schemas.
        /// </summary>
        /// <exception cref="RENRALIO.ECSystem.DirectoryExistsException">The folder holds a repository already.</exception>
        internal static void Create(string location, IList<ICCFWork> schemas)
        {
            string fullPath = GetFullPath(location);
            if (IsRepository(fullPath))
            {
                throw ThrowingPolicy.Apply(new RENRALIO.ECSystem.DirectoryExistsException(fullPath));
            }
            Directory.CreateDirectory(Path.Combine(fullPath, FilesFolderName));
            RepositoryStore store = new RepositoryStore(fullPath);
            store.m_schemas.AddRange(schemas);
            store.SaveSchemas();
            store.Save();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the full path of the repository folder.
        /// </summary>
        internal string Location
        {
            get { return m_location; }
        }

        /// <summary>
        /// Gets the schemas, each after the schemas it refers to.
        /// </summary>
        internal IList<ICCFWork> Schemas
        {
            get { return m_schemas.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the instances.
        /// </summary>
        internal IList<StoredInstance> Instances
        {
            get { return m_instances.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the relationships.
        /// </summary>
        internal IList<StoredRelationship> Relationships
        {
            get { return m_relationships.AsReadOnly(); }
        }

        #endregion

        #region Schemas

        /// <summary>
        /// Returns the schema of the full name, or null.
        /// </summary>
        internal ICCFWork FindSchema(string fullName)
        {
            return m_schemas.Find(delegate(ICCFWork schema) { return schema.FullName == fullName; });
        }

        /// <summary>
        /// Tells whether the class belongs to a schema of the repository.
        /// </summary>
        internal bool HoldsClass(ICCLan ccLan)
        {
            return ccLan != null && ccLan.Schema != null && FindClass(ccLan.Schema.Name, ccLan.Name) != null;
        }

        /// <summary>
        /// Adds the schema, or puts it in the place of the schema of the same name, writes the
        /// schemas and reloads the instances with them.
        /// </summary>
        internal void SetSchema(ICCFWork schema)
        {
            int index = m_schemas.FindIndex(delegate(ICCFWork held) { return held.Name == schema.Name; });
            if (index < 0)
            {
                m_schemas.Add(schema);
            }
            else
            {
                m_schemas[index] = schema;
            }
            SaveSchemas();
            Load();
        }

        private ICCLan FindClass(string schemaName, string className)
        {
            ICCFWork schema = m_schemas.Find(delegate(ICCFWork held) { return held.Name == schemaName; });
            return schema == null ? null : schema.GetClass(className);
        }

        #endregion

        #region Instances and relationships

        /// <summary>
        /// Returns the instance of the id, or null.
        /// </summary>
        internal StoredInstance FindInstance(string id)
        {
            return m_instances.Find(delegate(StoredInstance stored) { return stored.Id == id; });
        }

        /// <summary>
        /// Returns the relationship of the id, or null.
        /// </summary>
        internal StoredRelationship FindRelationship(string id)
        {
            return m_relationships.Find(delegate(StoredRelationship stored) { return stored.Id == id; });
        }

        /// <summary>
        /// Adds an instance.
        /// </summary>
        internal void Add(StoredInstance instance)
        {
            m_instances.Add(instance);
        }

        /// <summary>
        /// Adds a relationship.
        /// </summary>
        internal void Add(StoredRelationship relationship)
        {
            m_relationships.Add(relationship);
        }

        /// <summary>
        /// Removes an instance with its relationships and its backing file.
        /// </summary>
        internal void Remove(StoredInstance instance)
        {
            m_instances.Remove(instance);
            m_relationships.RemoveAll(delegate(StoredRelationship stored)
            {
                return stored.SourceId == instance.Id || stored.TargetId == instance.Id;
            });
            if (instance.FilePath != null)
            {
                File.Delete(GetFullFilePath(instance));
            }
        }

        /// <summary>
        /// Removes a relationship.
        /// </summary>
        internal void Remove(StoredRelationship relationship)
        {
            m_relationships.Remove(relationship);
        }

        /// <summary>
        /// Returns the relationships whose source or target is the instance.
        /// </summary>
        internal List<StoredRelationship> GetRelationshipsOf(string instanceId)
        {
            return m_relationships.FindAll(delegate(StoredRelationship stored)
            {
                return stored.SourceId == instanceId || stored.TargetId == instanceId;
            });
        }

        /// <summary>
        /// Returns the relationships the specifier describes from the instance, each with the
        /// instance it leads to: forward from the source to the target, backward from the target
        /// to the source. Derived classes of the relationship and related classes count when the
        /// specifier says they are polymorphic.
        /// </summary>
        internal List<KeyValuePair<StoredRelationship, StoredInstance>> GetRelated(string instanceId, QueryRelatedClassSpecifier specifier)
        {
            List<KeyValuePair<StoredRelationship, StoredInstance>> related = new List<KeyValuePair<StoredRelationship, StoredInstance>>();
            foreach (StoredRelationship relationship in m_relationships)
            {
                if (!IsOfClass(relationship.Relationship.ClassDefinition, specifier.RelationshipClass, specifier.IsRelationshipPolyMorphic))
                {
                    continue;
                }

                string relatedId = null;
                if (specifier.RelatedDirection != RelatedInstanceDirection.Backward && relationship.SourceId == instanceId)
                {
                    relatedId = relationship.TargetId;
                }
                else if (specifier.RelatedDirection != RelatedInstanceDirection.Forward && relationship.TargetId == instanceId)
                {
                    relatedId = relationship.SourceId;
                }

                StoredInstance instance = relatedId == null ? null : FindInstance(relatedId);
                if (instance != null && IsOfClass(instance.Instance.ClassDefinition, specifier.RelatedClass, specifier.IsRelatedPolyMorphic))
                {
                    related.Add(new KeyValuePair<StoredRelationship, StoredInstance>(relationship, instance));
                }
            }
            return related;
        }

        /// <summary>
        /// Tells whether a class is the class asked for or, when polymorphic, derives from it.
        /// </summary>
        internal static bool IsOfClass(ICCLan ccLan, ICCLan wanted, bool polymorphic)
        {
            return polymorphic ? ccLan.Is(wanted) : CCLanHelper.AreEqual(ccLan, wanted);
        }

        #endregion

        #region Backing files

        /// <summary>
        /// Returns the full path of the backing file of the instance.
        /// </summary>
        internal string GetFullFilePath(StoredInstance instance)
        {
            return Path.Combine(m_location, instance.FilePath);
        }

        /// <summary>
        /// Returns the time the backing file of the instance was last written in the repository.
        /// </summary>
        internal DateTime GetFileTime(StoredInstance instance)
        {
            return File.GetLastWriteTime(GetFullFilePath(instance));
        }

        /// <summary>
        /// Copies a file into the repository as the backing file of the instance, under files/
        /// with the given name when the instance has none yet. The copy gets a write time, in whole
        /// seconds, later than that of the file it replaces.
        /// </summary>
        internal void StoreFile(StoredInstance instance, string sourcePath, string fileName)
        {
            DateTime time = DateTime.Now;
            time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, DateTimeKind.Local);
            if (instance.FilePath == null)
            {
                instance.FilePath = GetFreeFilePath(fileName);
            }
            else if (File.Exists(GetFullFilePath(instance)))
            {
                DateTime previous = GetFileTime(instance);
                if (time <= previous)
                {
                    time = previous.AddSeconds(1);
                }
            }

            string fullPath = GetFullFilePath(instance);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            if (File.Exists(fullPath))
            {
                File.SetAttributes(fullPath, FileAttributes.Normal);
            }
            File.Copy(sourcePath, fullPath, true);
            File.SetAttributes(fullPath, FileAttributes.Normal);
            File.SetLastWriteTime(fullPath, time);
        }

        /// <summary>
        /// Returns a path under files/ for a new backing file of the name that no file uses yet:
        /// the name itself, or the name with a number added.
        /// </summary>
        private string GetFreeFilePath(string fileName)
        {
            string relativePath = Path.Combine(FilesFolderName, fileName);
            for (int number = 2; File.Exists(Path.Combine(m_location, relativePath)); number++)
            {
                relativePath = Path.Combine(FilesFolderName, string.Format(CultureInfo.InvariantCulture, "{0} ({1}){2}",
                    Path.GetFileNameWithoutExtension(fileName), number, Path.GetExtension(fileName)));
            }
            return relativePath;
        }

        #endregion

        #region Reading

        /// <summary>
        /// Reads the schemas, then the instances and relationships, from the folder.
        /// </summary>
        private void Load()
        {
            m_schemas = ReadSchemas();
            m_instances = new List<StoredInstance>();
            m_relationships = new List<StoredRelationship>();

            XElement root = XDocument.Load(Path.Combine(m_location, InstancesFileName)).Root;
            foreach (XElement element in root.Elements(ElementInstance))
            {
                StoredInstance instance = new StoredInstance(ReadInstance(element));
                instance.FilePath = (string)element.Attribute(AttributeFile);
                instance.LockOwner = (string)element.Attribute(AttributeLockedBy);
                if (element.Attribute(AttributeLock) != null)
                {
                    instance.LockState = (LockState)Enum.Parse(typeof(LockState), (string)element.Attribute(AttributeLock));
                }
                if (element.Attribute(AttributeChange) != null)
                {
                    instance.ChangeState = (ChangeTrackedState)Enum.Parse(typeof(ChangeTrackedState), (string)element.Attribute(AttributeChange));
                }
                instance.TrackingSuspended = (string)element.Attribute(AttributeTracking) == TrackingSuspended;
                m_instances.Add(instance);
            }
            foreach (XElement element in root.Elements(ElementRelationship))
            {
                m_relationships.Add(new StoredRelationship((ICCLRelationshipInstance)ReadInstance(element),
                    GetRequired(element, AttributeSource), GetRequired(element, AttributeTarget)));
            }
        }

        /// <summary>
        /// Reads the schemas of schema.xml; each may refer to those before it.
        /// </summary>
        private List<ICCFWork> ReadSchemas()
        {
            List<ICCFWork> schemas = new List<ICCFWork>();
            IExtendedParameters parameters = ExtendedParameters.Create();
            NamedValueAccessor<SchemaContextAccessor, object>.SetIn(parameters, schemas);
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            using (XmlReader reader = XmlReader.Create(Path.Combine(m_location, SchemaFileName), settings))
            {
                reader.MoveToContent();
                reader.ReadStartElement(ElementSchemas);
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    schemas.Add((ICCFWork)DynamicXmlSerializer.Deserialize(reader, parameters));
                }
            }
            return schemas;
        }

        /// <summary>
        /// Reads an instance or relationship element: its class, its id and its values. A value of
        /// a property the class no longer has is left out.
        /// </summary>
        private ICCLInstance ReadInstance(XElement element)
        {
            string schemaName = GetRequired(element, AttributeSchema);
            string className = GetRequired(element, AttributeClass);
            ICCLan ccLan = FindClass(schemaName, className);
            if (ccLan == null)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError("The repository has no class '" + schemaName + ":" + className + "'.", element.CreateReader()));
            }

            ICCLInstance instance = ccLan.CreateInstance();
            instance.InstanceId = GetRequired(element, AttributeId);
            foreach (XElement valueElement in element.Elements(ElementValue))
            {
                InstanceValues.SetValue(instance, GetRequired(valueElement, AttributeName),
                    (string)valueElement.Attribute(AttributeNull) == "true" ? null : valueElement.Value);
            }
            return instance;
        }

        private static string GetRequired(XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute == null)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError(element.Name + " does not contain " + attributeName + " attribute", element.CreateReader()));
            }
            return attribute.Value;
        }

        #endregion

        #region Writing

        /// <summary>
        /// Writes the instances and relationships to instances.xml.
        /// </summary>
        internal void Save()
        {
            XElement root = new XElement(ElementRepository);
            foreach (StoredInstance instance in m_instances)
            {
                XElement element = WriteInstance(ElementInstance, instance.Instance);
                if (instance.FilePath != null)
                {
                    element.SetAttributeValue(AttributeFile, instance.FilePath.Replace(Path.DirectorySeparatorChar, '/'));
                }
                if (instance.LockState != LockState.NoLock)
                {
                    element.SetAttributeValue(AttributeLockedBy, instance.LockOwner);
                    element.SetAttributeValue(AttributeLock, instance.LockState.ToString());
                }
                if (instance.ChangeState != ChangeTrackedState.Unchanged)
                {
                    element.SetAttributeValue(AttributeChange, instance.ChangeState.ToString());
                }
                if (instance.TrackingSuspended)
                {
                    element.SetAttributeValue(AttributeTracking, TrackingSuspended);
                }
                root.Add(element);
            }
            foreach (StoredRelationship relationship in m_relationships)
            {
                XElement element = WriteInstance(ElementRelationship, relationship.Relationship);
                element.SetAttributeValue(AttributeSource, relationship.SourceId);
                element.SetAttributeValue(AttributeTarget, relationship.TargetId);
                root.Add(element);
            }
            new XDocument(root).Save(Path.Combine(m_location, InstancesFileName));
        }

        private static XElement WriteInstance(string elementName, ICCLInstance instance)
        {
            XElement element = new XElement(elementName,
                new XAttribute(AttributeSchema, instance.ClassDefinition.Schema.Name),
                new XAttribute(AttributeClass, instance.ClassDefinition.Name),
                new XAttribute(AttributeId, instance.InstanceId));
            foreach (IECPropertyValue value in InstanceValues.GetPrimitiveValues(instance))
            {
                XElement valueElement = new XElement(ElementValue, new XAttribute(AttributeName, value.AccessString));
                if (value.IsNull)
                {
                    valueElement.SetAttributeValue(AttributeNull, "true");
                }
                else
                {
                    valueElement.Value = value.StringValue;
                }
                element.Add(valueElement);
            }
            return element;
        }

        /// <summary>
        /// Writes the schemas to schema.xml, each written by the schema model itself.
        /// </summary>
        private void SaveSchemas()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(Path.Combine(m_location, SchemaFileName), settings))
            {
                writer.WriteStartElement(ElementSchemas);
                foreach (ICCFWork schema in m_schemas)
                {
                    DynamicXmlSerializer.Serialize(writer, ExtendedParameters.Create(), schema);
                }
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
