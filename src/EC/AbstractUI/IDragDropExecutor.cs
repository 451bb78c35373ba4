/*
 * Declares a drag-and-drop handler whose drop, enter, leave and over methods receive this
 * library's DragDropEffect and an IDataObject instead of Windows Forms DragEventArgs. Feedback and
 * continue-drag still take Windows Forms arguments. Unlike IAUIDragNDropExecutor, DragLeave here
 * also receives the effects and the data.
 */
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.AbstractUI
{
    using System.Windows.Forms;
    using System.Collections;

    public interface IDragDropExecutor
    {
        IDataObject ExecuteCommand(ECSession session, Hashtable args, Hashtable context);
        void DragDrop(ECSession session, Hashtable context, DragDropEffect effects, IDataObject dataObject);
        void DragEnter(ECSession session, Hashtable context, DragDropEffect effects, IDataObject dataObject);
        void DragLeave(ECSession session, Hashtable context, DragDropEffect effects, IDataObject dataObject);
        void DragOver(ECSession session, Hashtable context, DragDropEffect effects, IDataObject dataObject);
        void GiveFeedback(ECSession session, Hashtable context, GiveFeedbackEventArgs eventArgs);
        void QueryContinueDrag(ECSession session, Hashtable context, QueryContinueDragEventArgs eventArgs);
    }
} 
