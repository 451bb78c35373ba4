namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Gives extensions both the primary selection and the sub-selection of the host control.
    /// </summary>
    public interface IAUISelectionProvider
    {
        #region Properties

        // Many user-interfaces define a `selection control' that allows users to work with a subset of the objects
        // displayed in the workspace. As such, manager and executor extensions should always be aware of the current
        // selection control as they provide support for the user-interface at large.
        //
        // Commands described in `IECPackageProvider' are primarily for use on the selected objects, but special commands
        // may be described that operate on objects that reside within the selection control but are not currently
        // selected. These option commands should consume the sub-selection control in their context. A command that
        // toggles the visibility of the sub-selection from within a graphical workspace is an example of the kind of
        // command that would use this routine.
        IAUISelectionControl Selection { get; }
        /// <summary>
        /// The sub-selection holds objects that are inside the selection control but are not
        /// currently selected.
        /// </summary>
        IAUISelectionControl SubSelection { get; }

        #endregion
    }
} 
