using RENRALIO.Collections;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// ProcessedInstancesAccessor
    /// </summary>
    public class ProcessedInstancesAccessor
        :
            NamedValueAccessor<ProcessedInstancesAccessor, ProcessedInstanceTracker>
    {

    }
}
