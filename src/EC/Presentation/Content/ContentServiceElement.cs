using System.Runtime.Serialization;
using System.ServiceModel;
using RENRALIO.EC.Persistence;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem;

namespace RENRALIO.EC.Presentation.Content
{
    /// <summary>
    /// The problem this is meant to solve is two part.
    /// 1. When a client side pageable container asks the supplier for its set of objects, it needs the 
    ///    the item(s) for the container object and an optional mapping assemly/type to handle persisting those items.
    /// 2. In the Service layer, if the instances used to persist from the client-side is held a list, they can all
    ///    be returned together.
    /// </summary>
    [DataContract]
    public class ContentServiceElement : AUIDisplayItem
    {
        [DataMember]
        public object Element;

        [DataMember]
        public string ElementToDatasetMapperAssembly;

        [DataMember]
        public string ElementToDatasetMapperType;

        [DataMember]
        public ChangeSetElementState ElementChangeSetElementState;

        /// <summary>
        /// Defaults the state to Existing, matching how the container adds instances to the change
        /// set.
        /// </summary>
        public ContentServiceElement(object element, string mapperAssembly, string mapperType)
            : this(element, mapperAssembly, mapperType, ChangeSetElementState.Existing)
        { }
        
        /// <summary>
        /// The key comes from the instance when it has an id and a class with a schema; otherwise
        /// from a wrapped display item; otherwise it stays unset.
        /// </summary>
        public ContentServiceElement(object element, string mapperAssembly, string mapperType, ChangeSetElementState changeSetElementState)
        {
            Element = element;
            ElementToDatasetMapperAssembly = mapperAssembly;
            ElementToDatasetMapperType = mapperType;
            ElementChangeSetElementState = changeSetElementState;

            if (Element == null)
                return;
#pragma warning disable 219, 168
            ICCLInstance instance = Element as ICCLInstance;
            if (instance != null && instance.InstanceId != null && instance.ClassDefinition != null && instance.ClassDefinition.Schema != null)
            {
                Key = new ECTypedKey(instance);
                return;
            }

            AUIDisplayItem item = Element as AUIDisplayItem;
#pragma warning restore 219, 168
            if(item != null)
            {
                Key = item.Key;
            }
        }

        /// <summary>
        /// True only when the element is an instance itself; a list of instances returns false.
        /// </summary>
        public bool TryGetBackedICCLInstance(out ICCLInstance instance)
        {
            instance = Element as ICCLInstance;

            return (instance != null);
        }
    }
}
