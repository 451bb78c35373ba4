using RENRALIO.ECSystem.Session;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Each array entry is one top-level toolbar.
    /// </summary>
    public interface IECToolBarProvider
    {
        /// <summary> Gets the top-level toolbars associated with the provider </summary>
        AUICommandItemList[] GetToolBars(ECSession session, IExtendedParameters extendedParameters);
    }
}
