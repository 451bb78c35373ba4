/*
 * Declares an accessor for an int node priority under an explicit key name, and an auto-expand
 * accessor whose value type is itself.
 */
namespace RENRALIO.EC.Presentation.Navigation
{
    [RENRALIO.Collections.KeyName("RENRALIO.EC.Presentation.Navigation.NodePriorityData")]
    public class NodePriorityData : RENRALIO.Collections.NamedValueAccessor<NodePriorityData, int> 
    { 
    }

    public class NodeAutoExpandAccessor : RENRALIO.Collections.NamedValueAccessor<NodeAutoExpandAccessor, NodeAutoExpandAccessor>
    {
    }
}
