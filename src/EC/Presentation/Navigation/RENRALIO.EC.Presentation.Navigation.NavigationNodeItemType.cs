/*
 * Names the extended-data entry that records what kind of object a navigation node shows, and
 * holds the type-system name that the node factory uses plus one string per node kind.
 */
using RENRALIO.Collections;

namespace RENRALIO.EC.Presentation.Navigation
{

    [KeyName("RENRALIO.EC.Presentation.Navigation.StandardDisplayItemType")]
    public class StandardDisplayItemType : NamedValueAccessor<StandardDisplayItemType, string>
    {
        public const string TypeSystemName = "StandardDisplayItemTypes";

        public const string CCFWorkItem = "CCFWork_Item";
        public const string CCLanItem = "CCLan_Item";
        public const string CCLRelationshipClassItem = "CCLRelationshipClass_Item";
        public const string CCLInstanceItem = "CCLInstance_Item";
        public const string ECSearchRootItem = "ECSearchRoot_Item";


    }

}
