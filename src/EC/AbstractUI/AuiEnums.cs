/*
 * Holds the string keys used to look up extended parameters, and the small integer enumerations
 * the abstract UI shares for display, docking, drag-and-drop, search order, sorting and tree
 * insertion.
 */
using System.Runtime.CompilerServices;

namespace RENRALIO.EC.AbstractUI
{
    public static class AuiExtendedParametersConstants
    {
        /// <summary>
        /// Each key's value is the same text as its constant name, so code that uses the literal
        /// string reaches the same entry.
        /// </summary>
        public const string SelectionControlKey = @"SelectionControlKey";
        public const string DisplayItemClickedKey = @"DisplayItemClickedKey";
        public const string CustomToolTipKey = @"CustomToolTipKey";
        public const string ToolTipFooterKey = @"ToolTipFooterKey";
        public const string ToolTipOverrideKey = @"ToolTipOverrideKey";
        public const string ToolTipFooterImageKey = @"ToolTipFooterImageKey";
    }

    /// <summary>
    /// These enums have no explicit values, so members are numbered from 0 in declaration order,
    /// and reordering them changes the stored numbers.
    /// </summary>
    public enum DisplayStyle : int
    {
        Image,
        ImageAndText,
        Text
    }

    public enum DockLocation : int
    {
        Top,
        Bottom,
        Left,
        Right
    }
    
    public enum DragDropEffect : int
    {
        /// <summary>
        /// These values count up from 0 and are not bit flags: Copy | Move gives 3, which is the
        /// same value as Link.
        /// </summary>
        None = 0, Copy = 1, Move = 2, Link = 3
    }

    public enum DragDropPosition : int
    {
        Before, After, Inside
    }

    public enum SearchType : int
    {
        PropertyFirst, ClassFirst, Class
    }

    public enum SortMode : int
    {
        None, Ascending, Descending
    }

    public enum TreeNodeInsertLocation : int
    {
        AtRootLevelLast,
        AtRootLevelBeforeAnchor,
        AtChildLevelLast,
        AtChildLevelBeforeAnchor
    }

    
}
