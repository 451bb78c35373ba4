/*
 * Declares an extended-data accessor whose value is a sequence of CCL instances.
 */
using System.Collections.Generic;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Collections;

namespace RENRALIO.EC.Presentation.Navigation
{
    public class InstanceNodeSameLabelInstances : RENRALIO.Collections.NamedValueAccessor<InstanceNodeSameLabelInstances, IEnumerable<ICCLInstance>>
    {
     
    }
}
