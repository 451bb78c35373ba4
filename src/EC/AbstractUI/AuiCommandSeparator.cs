namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Class to represent menu and toolbar separators of <see cref="AUICommandItem"/>.
    /// This is a specialized <see cref="AUICommandItem"/> representing a separator.
    /// </summary>
    public class AuiCommandSeparator: AUICommandItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuiCommandSeparator"/> class.
        /// </summary>
        public AuiCommandSeparator()
            : base("", "", "", "", true, true, true)
        {
        }
    }
}
