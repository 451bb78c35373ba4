using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Each array entry is one top-level menu.
    /// </summary>
    public interface IECMenuProvider
    {
        /// <summary> Gets the top-level menus associated with the provider </summary>
        AUICommandItemList[] GetMenus(ECSession session);
    }
} 
