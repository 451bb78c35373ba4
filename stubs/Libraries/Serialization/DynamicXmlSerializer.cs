// Stand-in for the maker's RENRALIO.Serialization library: DynamicXmlSerializer (own code, written from its callers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using RENRALIO.Collections;
using RENRALIO.Exceptions;

namespace RENRALIO.Serialization
{
    /// <summary>
    /// Writes objects as XML that names their types, and reads them back as objects of those types.
    /// </summary>
    /// <remarks>
    /// An <see cref="IXmlSerializableWithContext"/> writes its own element and puts the type
    /// attribute on it (<see cref="WriteTypeAttribute"/>); reading creates it through its
    /// parameterless constructor and lets it read that element. Any other object is written as an
    /// Object element of this serializer carrying the type attribute, holding what .NET's
    /// serializers write of it: the <see cref="DataContractSerializer"/> for data contracts and
    /// serializable types, the <see cref="XmlSerializer"/> for other classes. Null is written as a
    /// Null element. Reading raises <see cref="BeforeDeserializationEvent"/> first and passes every
    /// object read through <see cref="ObjectSurrogateList"/>. Type names are read through the
    /// assembly and namespace conversions registered here.
    /// </remarks>
    public static class DynamicXmlSerializer
    {
        #region Fields

        /// <summary>
        /// The namespace of the elements and the attribute this serializer writes.
        /// </summary>
        internal const string XmlNamespace = "http://RENRALIO.Serialization";
        private const string XmlPrefix = "dxs";
        private const string XmlAttributeType = "type";
        private const string XmlElementObject = "Object";
        private const string XmlElementNull = "Null";

        private static readonly object s_lock = new object();
        private static readonly Dictionary<string, string> s_assemblyConversions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> s_namespaceConversions = new Dictionary<string, string>(StringComparer.Ordinal);
        private static readonly List<ObjectSurrogate> s_objectSurrogates = new List<ObjectSurrogate>();
        private static readonly Dictionary<Type, DataContractSerializer> s_dataContractSerializers = new Dictionary<Type, DataContractSerializer>();
        private static readonly Dictionary<Type, XmlSerializer> s_xmlSerializers = new Dictionary<Type, XmlSerializer>();
        private static readonly DataContractResolver s_typeNameResolver = new TypeNameResolver();

        /// <summary>
        /// The extended parameters of the serialization running on this thread, for the objects
        /// that .NET's serializers hand back to this serializer through <see cref="DynamicTypeSurrogate"/>.
        /// </summary>
        [ThreadStatic]
        private static IExtendedParameters s_currentParameters;

        #endregion

        #region Configuration

        /// <summary>
        /// Raised before each object is read, with the extended parameters it is read with.
        /// </summary>
        public static event EventHandler<BeforeDeserializationEventArgs> BeforeDeserializationEvent;

        /// <summary>
        /// Gets the surrogates every deserialized object passes through, in order.
        /// </summary>
        public static IList<ObjectSurrogate> ObjectSurrogateList
        {
            get { return s_objectSurrogates; }
        }

        /// <summary>
        /// Makes a type name that names the assembly <paramref name="from"/> resolve in the
        /// assembly <paramref name="to"/>.
        /// </summary>
        /// <param name="from">The simple assembly name found in serialized data.</param>
        /// <param name="to">The simple name of the assembly to resolve it in.</param>
        public static void AddAssemblyConversion(string from, string to)
        {
            lock (s_lock)
            {
                s_assemblyConversions[from] = to;
            }
        }

        /// <summary>
        /// Makes a type name in the namespace <paramref name="from"/> (or one below it) resolve in
        /// the namespace <paramref name="to"/>.
        /// </summary>
        /// <param name="from">The namespace found in serialized data.</param>
        /// <param name="to">The namespace to resolve it in.</param>
        public static void AddNamespaceConversion(string from, string to)
        {
            lock (s_lock)
            {
                s_namespaceConversions[from] = to;
            }
        }

        #endregion

        #region Writing

        /// <summary>
        /// Writes the object with its type.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="obj">The object, or null.</param>
        public static void Serialize(XmlWriter writer, object obj)
        {
            Serialize(writer, null, obj);
        }

        /// <summary>
        /// Writes the object with its type, passing the extended parameters to the objects that
        /// write themselves.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="parameters">The extended parameters; a new bag when null.</param>
        /// <param name="obj">The object, or null.</param>
        public static void Serialize(XmlWriter writer, IExtendedParameters parameters, object obj)
        {
            if (parameters == null)
            {
                parameters = ExtendedParameters.Create();
            }

            if (obj == null)
            {
                writer.WriteStartElement(XmlPrefix, XmlElementNull, XmlNamespace);
                writer.WriteEndElement();
                return;
            }

            IXmlSerializableWithContext selfWriting = obj as IXmlSerializableWithContext;
            if (selfWriting != null)
            {
                selfWriting.WriteXml(writer, parameters);
                return;
            }

            Type type = obj.GetType();
            writer.WriteStartElement(XmlPrefix, XmlElementObject, XmlNamespace);
            WriteTypeAttribute(writer, obj);

            IExtendedParameters outerParameters = s_currentParameters;
            s_currentParameters = parameters;
            try
            {
                if (UsesDataContractSerializer(type))
                {
                    GetDataContractSerializer(type).WriteObject(writer, obj);
                }
                else
                {
                    GetXmlSerializer(type).Serialize(writer, obj);
                }
            }
            finally
            {
                s_currentParameters = outerParameters;
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the type attribute of the object on the element just started.
        /// </summary>
        /// <param name="writer">The writer, right after a start element.</param>
        /// <param name="obj">The object the element stands for.</param>
        public static void WriteTypeAttribute(XmlWriter writer, object obj)
        {
            writer.WriteAttributeString(XmlPrefix, XmlAttributeType, XmlNamespace, GetPartiallyQualifiedTypeName(obj.GetType()));
        }

        /// <summary>
        /// Gets the name of the type with the simple names of its assemblies (and of those of its
        /// type arguments) and no version, culture or key, e.g.
        /// "System.Collections.Generic.List`1[[System.String, mscorlib]], mscorlib".
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The partially qualified name.</returns>
        public static string GetPartiallyQualifiedTypeName(Type type)
        {
            return GetTypeNameWithoutAssembly(type) + ", " + type.Assembly.GetName().Name;
        }

        private static string GetTypeNameWithoutAssembly(Type type)
        {
            if (type.IsArray)
            {
                int rank = type.GetArrayRank();
                return GetTypeNameWithoutAssembly(type.GetElementType()) + (rank == 1 ? "[]" : "[" + new string(',', rank - 1) + "]");
            }

            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                StringBuilder name = new StringBuilder(type.GetGenericTypeDefinition().FullName);
                name.Append('[');
                Type[] arguments = type.GetGenericArguments();
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (i > 0)
                    {
                        name.Append(',');
                    }
                    name.Append('[').Append(GetPartiallyQualifiedTypeName(arguments[i])).Append(']');
                }
                name.Append(']');
                return name.ToString();
            }

            return type.FullName;
        }

        #endregion

        #region Reading

        /// <summary>
        /// Reads the object whose element the reader is on, consuming the element.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>The object, or null.</returns>
        public static object Deserialize(XmlReader reader)
        {
            return Deserialize(reader, null);
        }

        /// <summary>
        /// Reads the object whose element the reader is on, consuming the element, with the
        /// extended parameters as context.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="parameters">The extended parameters; a new bag when null.</param>
        /// <returns>The object, or null.</returns>
        public static object Deserialize(XmlReader reader, IExtendedParameters parameters)
        {
            if (parameters == null)
            {
                parameters = ExtendedParameters.Create();
            }

            EventHandler<BeforeDeserializationEventArgs> handler = BeforeDeserializationEvent;
            if (handler != null)
            {
                handler(null, new BeforeDeserializationEventArgs(parameters));
            }

            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError("Expected to find the element of an object.", reader));
            }

            if (reader.LocalName == XmlElementNull && reader.NamespaceURI == XmlNamespace)
            {
                reader.Skip();
                return null;
            }

            string typeName = reader.GetAttribute(XmlAttributeType, XmlNamespace);
            if (typeName == null)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError("Element '" + reader.Name + "' does not carry the type attribute.", reader));
            }

            Type type = ResolveType(typeName);
            if (type == null)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError("The type '" + typeName + "' cannot be found.", reader));
            }

            if (typeof(IXmlSerializableWithContext).IsAssignableFrom(type))
            {
                IXmlSerializableWithContext selfReading = (IXmlSerializableWithContext)Activator.CreateInstance(type, true);
                selfReading.ReadXml(reader, parameters);
                return ApplyObjectSurrogates(selfReading, type);
            }

            IExtendedParameters outerParameters = s_currentParameters;
            s_currentParameters = parameters;
            try
            {
                object result;
                reader.ReadStartElement();
                reader.MoveToContent();
                if (UsesDataContractSerializer(type))
                {
                    // The surrogate of the serializer passes this object and each one inside it
                    // through the object surrogates.
                    result = GetDataContractSerializer(type).ReadObject(reader);
                }
                else
                {
                    result = ApplyObjectSurrogates(GetXmlSerializer(type).Deserialize(reader), type);
                }
                reader.MoveToContent();
                reader.ReadEndElement();
                return result;
            }
            catch (SerializationException e)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError("An object of type '" + typeName + "' cannot be read: " + e.Message, reader, e));
            }
            catch (InvalidOperationException e)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError("An object of type '" + typeName + "' cannot be read: " + e.Message, reader, e));
            }
            finally
            {
                s_currentParameters = outerParameters;
            }
        }

        /// <summary>
        /// Passes a deserialized object through the object surrogates.
        /// </summary>
        internal static object ApplyObjectSurrogates(object obj, Type targetType)
        {
            foreach (ObjectSurrogate surrogate in s_objectSurrogates)
            {
                obj = surrogate.GetObject(obj, targetType);
            }
            return obj;
        }

        /// <summary>
        /// Finds the type of a name written by <see cref="GetPartiallyQualifiedTypeName"/> (or a
        /// fully qualified one), through the assembly and namespace conversions. A name without
        /// an assembly is looked for in every loaded assembly.
        /// </summary>
        /// <returns>The type, or null when it cannot be found.</returns>
        internal static Type ResolveType(string typeName)
        {
            return Type.GetType(typeName, ResolveAssembly, ResolveTypeInAssembly, false);
        }

        private static Assembly ResolveAssembly(AssemblyName assemblyName)
        {
            string name = assemblyName.Name;
            lock (s_lock)
            {
                string converted;
                if (s_assemblyConversions.TryGetValue(name, out converted))
                {
                    name = converted;
                }
            }

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(assembly.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }

            try
            {
                return Assembly.Load(name);
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static Type ResolveTypeInAssembly(Assembly assembly, string typeName, bool ignoreCase)
        {
            typeName = ConvertNamespace(typeName);
            if (assembly != null)
            {
                return assembly.GetType(typeName, false, ignoreCase);
            }

            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = loaded.GetType(typeName, false, ignoreCase);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        private static string ConvertNamespace(string typeName)
        {
            lock (s_lock)
            {
                foreach (KeyValuePair<string, string> conversion in s_namespaceConversions)
                {
                    if (typeName.StartsWith(conversion.Key + ".", StringComparison.Ordinal))
                    {
                        return conversion.Value + typeName.Substring(conversion.Key.Length);
                    }
                }
            }
            return typeName;
        }

        #endregion

        #region Objects carried by DynamicType

        /// <summary>
        /// Writes the object as a string of XML, with the extended parameters of the serialization
        /// running on this thread.
        /// </summary>
        internal static string ToXml(object obj)
        {
            StringBuilder xml = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (StringWriter stringWriter = new StringWriter(xml, CultureInfo.InvariantCulture))
            using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
            {
                Serialize(writer, s_currentParameters, obj);
            }
            return xml.ToString();
        }

        /// <summary>
        /// Reads an object from a string written by <see cref="ToXml"/>, with the extended
        /// parameters of the deserialization running on this thread.
        /// </summary>
        internal static object FromXml(string xml)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (StringReader stringReader = new StringReader(xml))
            using (XmlReader reader = XmlReader.Create(stringReader, settings))
            {
                return Deserialize(reader, s_currentParameters);
            }
        }

        #endregion

        #region .NET serializers

        private static bool UsesDataContractSerializer(Type type)
        {
            return type.IsSerializable
                || type.IsDefined(typeof(DataContractAttribute), false)
                || type.IsDefined(typeof(CollectionDataContractAttribute), false);
        }

        private static DataContractSerializer GetDataContractSerializer(Type type)
        {
            lock (s_lock)
            {
                DataContractSerializer serializer;
                if (!s_dataContractSerializers.TryGetValue(type, out serializer))
                {
                    serializer = new DataContractSerializer(type, new Type[] { typeof(DynamicType) }, int.MaxValue, false, false, DynamicTypeSurrogate.Instance, s_typeNameResolver);
                    s_dataContractSerializers.Add(type, serializer);
                }
                return serializer;
            }
        }

        private static XmlSerializer GetXmlSerializer(Type type)
        {
            lock (s_lock)
            {
                XmlSerializer serializer;
                if (!s_xmlSerializers.TryGetValue(type, out serializer))
                {
                    serializer = new XmlSerializer(type);
                    s_xmlSerializers.Add(type, serializer);
                }
                return serializer;
            }
        }

        /// <summary>
        /// Names the types the data contracts do not know by their partially qualified names, so
        /// that any object the data contract serializer meets can be read back.
        /// </summary>
        private sealed class TypeNameResolver : DataContractResolver
        {
            private const string TypeNamespace = XmlNamespace + "/Types";

            public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
            {
                if (knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace))
                {
                    return true;
                }
                XmlDictionary dictionary = new XmlDictionary();
                typeName = dictionary.Add(XmlConvert.EncodeLocalName(GetPartiallyQualifiedTypeName(type)));
                typeNamespace = dictionary.Add(TypeNamespace);
                return true;
            }

            public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
            {
                if (typeNamespace == TypeNamespace)
                {
                    return ResolveType(XmlConvert.DecodeName(typeName));
                }
                return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
            }
        }

        #endregion
    }
}
