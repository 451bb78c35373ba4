/*
 * Declares the two drag callbacks a drop target handles: over and drop.
 */
namespace RENRALIO.EC.AbstractUI
{
    public interface IDropTarget
    {
        void DragOver(AUIDragEventArgs args);
        void Drop(AUIDragEventArgs args);
    }
} 
