/*
 * Declares a drag-and-drop handler. ExecuteCommand builds the IDataObject to drag from a session
 * plus args and context Hashtables. Each Windows Forms drag and feedback event then arrives with
 * the session and a context table. The tables are untyped, so caller and implementer must agree on
 * their keys and values.
 */
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.AbstractUI
{
    using System;
    using System.Windows.Forms;
    using System.Collections;

    public interface IAUIDragNDropExecutor
    {
        IDataObject ExecuteCommand(ECSession session, Hashtable args, Hashtable context);
        void DragDrop(ECSession session, Hashtable context, DragEventArgs eventArgs);
        void DragEnter(ECSession session, Hashtable context, DragEventArgs eventArgs);
        void DragLeave(ECSession session, Hashtable context, EventArgs eventArgs);
        void DragOver(ECSession session, Hashtable context, DragEventArgs eventArgs);
        void GiveFeedback(ECSession session, Hashtable context, GiveFeedbackEventArgs eventArgs);
        void QueryContinueDrag(ECSession session, Hashtable context, QueryContinueDragEventArgs eventArgs);
    }
} 
