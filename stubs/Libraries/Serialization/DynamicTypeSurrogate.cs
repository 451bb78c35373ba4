// Stand-in for the maker's RENRALIO.Serialization library: DynamicTypeSurrogate (own code, written from its callers).
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace RENRALIO.Serialization
{
    /// <summary>
    /// The data contract surrogate that lets WCF operations carry objects a data contract cannot
    /// describe. Objects that write themselves (<see cref="IXmlSerializableWithContext"/>) and
    /// values declared as an interface that is not a collection travel as a
    /// <see cref="DynamicType"/> holding the XML of <see cref="DynamicXmlSerializer"/>, and are read
    /// back from it. Every object read passes through <see cref="DynamicXmlSerializer.ObjectSurrogateList"/>.
    /// </summary>
    public static class DynamicTypeSurrogate
    {
        /// <summary>
        /// The surrogate given to the data contract serializers.
        /// </summary>
        internal static readonly IDataContractSurrogate Instance = new Surrogate();

        /// <summary>
        /// Installs the surrogate on every operation of the contract that is not formatted with
        /// the XmlSerializer: its data contract serializer behavior is replaced by one that
        /// creates each serializer with the surrogate and with the operation's known types,
        /// <see cref="DynamicType"/> among them. Must run before the channel or the service host
        /// is opened; running it again changes nothing.
        /// </summary>
        /// <param name="contractDescription">The contract.</param>
        public static void SetSurrogateOnAllOperations(ContractDescription contractDescription)
        {
            foreach (OperationDescription operation in contractDescription.Operations)
            {
                if (operation.Behaviors.Find<XmlSerializerOperationBehavior>() != null)
                {
                    continue;
                }

                if (!operation.KnownTypes.Contains(typeof(DynamicType)))
                {
                    operation.KnownTypes.Add(typeof(DynamicType));
                }

                DataContractSerializerOperationBehavior existing = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (existing is SurrogateOperationBehavior)
                {
                    continue;
                }

                SurrogateOperationBehavior behavior;
                if (existing == null)
                {
                    behavior = new SurrogateOperationBehavior(operation, new DataContractFormatAttribute());
                }
                else
                {
                    behavior = new SurrogateOperationBehavior(operation, existing.DataContractFormatAttribute);
                    behavior.MaxItemsInObjectGraph = existing.MaxItemsInObjectGraph;
                    behavior.IgnoreExtensionDataObject = existing.IgnoreExtensionDataObject;
                    operation.Behaviors.Remove(existing);
                }
                operation.Behaviors.Add(behavior);
            }
        }

        /// <summary>
        /// Tells whether values of the type travel as a <see cref="DynamicType"/>.
        /// </summary>
        private static bool IsCarriedAsDynamicType(Type type)
        {
            if (typeof(IXmlSerializableWithContext).IsAssignableFrom(type))
            {
                return true;
            }
            return type.IsInterface && !IsCollectionInterface(type);
        }

        private static bool IsCollectionInterface(Type type)
        {
            if (type == typeof(IEnumerable) || type == typeof(ICollection) || type == typeof(IList) || type == typeof(IDictionary))
            {
                return true;
            }
            if (!type.IsGenericType)
            {
                return false;
            }
            Type definition = type.GetGenericTypeDefinition();
            return definition == typeof(IEnumerable<>)
                || definition == typeof(ICollection<>)
                || definition == typeof(IList<>)
                || definition == typeof(IDictionary<,>);
        }

        /// <summary>
        /// The data contract serializer behavior of an operation whose serializers carry the
        /// surrogate and the known types of the operation. (Some WCF runtimes hand the
        /// formatter no known types of their own.)
        /// </summary>
        private sealed class SurrogateOperationBehavior : DataContractSerializerOperationBehavior
        {
            private readonly OperationDescription m_operation;

            public SurrogateOperationBehavior(OperationDescription operation, DataContractFormatAttribute format)
                : base(operation, format)
            {
                m_operation = operation;
                DataContractSurrogate = Instance;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return new DataContractSerializer(type, name, ns, WithOperationKnownTypes(knownTypes), MaxItemsInObjectGraph, IgnoreExtensionDataObject, false, DataContractSurrogate);
            }

            public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
            {
                return new DataContractSerializer(type, name, ns, WithOperationKnownTypes(knownTypes), MaxItemsInObjectGraph, IgnoreExtensionDataObject, false, DataContractSurrogate);
            }

            private List<Type> WithOperationKnownTypes(IList<Type> knownTypes)
            {
                List<Type> allKnownTypes = knownTypes == null ? new List<Type>() : new List<Type>(knownTypes);
                foreach (Type knownType in m_operation.KnownTypes)
                {
                    if (!allKnownTypes.Contains(knownType))
                    {
                        allKnownTypes.Add(knownType);
                    }
                }
                return allKnownTypes;
            }
        }

        private sealed class Surrogate : IDataContractSurrogate
        {
            private static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

            public Type GetDataContractType(Type type)
            {
                return IsCarriedAsDynamicType(type) ? typeof(DynamicType) : type;
            }

            public object GetObjectToSerialize(object obj, Type targetType)
            {
                if (obj == null || obj is DynamicType)
                {
                    return obj;
                }
                // Elements declared as object are written with the type name of their own class,
                // so each is put into the form it travels in beforehand.
                if (obj.GetType() == typeof(object[]))
                {
                    return Array.ConvertAll((object[])obj, element => GetObjectToSerialize(element, typeof(object)));
                }
                if (obj.GetType() == typeof(Hashtable))
                {
                    Hashtable entries = new Hashtable();
                    foreach (DictionaryEntry entry in (Hashtable)obj)
                    {
                        entries.Add(GetObjectToSerialize(entry.Key, typeof(object)), GetObjectToSerialize(entry.Value, typeof(object)));
                    }
                    return entries;
                }
                // A value declared as object (or, on some runtimes, as an interface that is not a
                // collection) is read back only as a primitive or a known type: the others travel
                // as a DynamicType.
                if (targetType == typeof(DynamicType) || IsCarriedAsDynamicType(targetType) || IsCarriedAsDynamicType(obj.GetType())
                    || (targetType == typeof(object) && Type.GetTypeCode(obj.GetType()) == TypeCode.Object))
                {
                    return new DynamicType(DynamicXmlSerializer.ToXml(obj));
                }
                if (Attribute.IsDefined(obj.GetType(), typeof(DataContractAttribute)))
                {
                    return WithMembersDeclaredAsObjectCarried(obj);
                }
                return obj;
            }

            /// <summary>
            /// Returns the data contract object itself, or a copy of it whose data members declared
            /// as object hold the form their values travel in.
            /// </summary>
            private object WithMembersDeclaredAsObjectCarried(object obj)
            {
                object copy = null;
                for (Type type = obj.GetType(); type != null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.FieldType != typeof(object) || !Attribute.IsDefined(field, typeof(DataMemberAttribute)))
                        {
                            continue;
                        }
                        object value = field.GetValue(obj);
                        object carried = GetObjectToSerialize(value, typeof(object));
                        if (carried != value)
                        {
                            copy = copy ?? s_memberwiseClone.Invoke(obj, null);
                            field.SetValue(copy, carried);
                        }
                    }
                }
                return copy ?? obj;
            }

            public object GetDeserializedObject(object obj, Type targetType)
            {
                DynamicType dynamicType = obj as DynamicType;
                if (dynamicType != null)
                {
                    return DynamicXmlSerializer.FromXml(dynamicType.Xml);
                }
                return DynamicXmlSerializer.ApplyObjectSurrogates(obj, targetType);
            }

            public object GetCustomDataToExport(MemberInfo memberInfo, Type dataContractType)
            {
                return null;
            }

            public object GetCustomDataToExport(Type clrType, Type dataContractType)
            {
                return null;
            }

            public void GetKnownCustomDataTypes(Collection<Type> customDataTypes)
            {
            }

            public Type GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData)
            {
                return null;
            }

            public CodeTypeDeclaration ProcessImportedType(CodeTypeDeclaration typeDeclaration, CodeCompileUnit compileUnit)
            {
                return typeDeclaration;
            }
        }
    }
}
