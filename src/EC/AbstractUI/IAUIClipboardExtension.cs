/*
 * Declares cut, copy and paste handlers, each receiving ClipboardEventArgs.
 */
namespace RENRALIO.EC.AbstractUI
{
    public interface IAUIClipboardExtension
    {
        void OnCut(ClipboardEventArgs args);
        void OnCopy(ClipboardEventArgs args);
        void OnPaste(ClipboardEventArgs args);
    }
} 
