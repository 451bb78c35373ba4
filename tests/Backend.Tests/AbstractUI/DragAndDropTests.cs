/*
 * Checks that the drag-and-drop executor and the drop-target executor, both obtained through
 * GetInstance, pass events to the shared extensions loaded by ExtensionDirectory.Initialize and to
 * a recorder the test registers. Each test registers its recorder before the calls and unregisters
 * it in a finally block, so it does not stay registered after the test. The expected logs put
 * shared entries before host entries, which fixes the order in which extensions are asked.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Session;
using Xunit;

namespace RENRALIO.Tests.AbstractUI
{
    /// <summary>
    /// Drags and drops reach the drag-and-drop executors and the drop targets, the shared
    /// ones (through ecom.config) and the ones the host registered.
    /// </summary>
    public class DragAndDropTests
    {
        public DragAndDropTests()
        {
            // Loads the shared extensions whose "shared:" entries the expected logs below rely on.
            ExtensionDirectory.Initialize();
        }

        /// <summary>
        /// Every drag event reaches the shared executor and the host's, and the first executor
        /// that gives a data object supplies the drag's data.
        /// </summary>
        [Fact]
        public void DragEventsReachEveryExecutor()
        {
            AUIDragNDropExecutor executor = AUIDragNDropExecutor.GetInstance();
            RecordingDragExecutor host = new RecordingDragExecutor("host");
            ECSession session = SessionManager.CreateSession(false, null);
            CallLog log = new CallLog();
            // The same context goes to every call: it carries the log the recorders append to and
            // names "host" as giver, the value the data assertion below expects.
            Hashtable context = new Hashtable { { "log", log }, { "giver", "host" } };
            // Data "x", key state 0, position (1, 2), all effects allowed, Copy as the current
            // effect.
            DragEventArgs drag = new DragEventArgs(new DataObject("x"), 0, 1, 2, DragDropEffects.All, DragDropEffects.Copy);
            executor.RegisterExtension(host);
            try
            {
                // The shared executor is asked first, yet the data reads "host", so the shared
                // turn gave no data object.
                IDataObject data = executor.ExecuteCommand(session, new Hashtable(), context);
                executor.DragEnter(session, context, drag);
                executor.DragOver(session, context, drag);
                executor.GiveFeedback(session, context, new GiveFeedbackEventArgs(DragDropEffects.Copy, true));
                executor.QueryContinueDrag(session, context, new QueryContinueDragEventArgs(0, false, DragAction.Continue));
                executor.DragLeave(session, context, EventArgs.Empty);
                executor.DragDrop(session, context, drag);

                Assert.Equal("host", data.GetData(typeof(string)));
                // Each event appears as a shared/host pair, so no executor keeps the event from
                // the next one.
                Assert.Equal(new[]
                {
                    "shared:execute", "host:execute", "shared:enter", "host:enter", "shared:over", "host:over",
                    "shared:feedback", "host:feedback", "shared:continue", "host:continue",
                    "shared:leave", "host:leave", "shared:drop", "host:drop"
                }, log.Calls);
            }
            finally
            {
                executor.UnregisterExtension(host);
            }
        }

        /// <summary>
        /// Drag-over and drop go to the drop targets in order, shared first, until one handles
        /// them.
        /// </summary>
        [Fact]
        public void DropsReachTheTargetsUntilOneHandlesThem()
        {
            AUIDropTargetExecutor executor = AUIDropTargetExecutor.GetInstance();
            RecordingDropTarget host = new RecordingDropTarget("host");
            CallLog log = new CallLog();
            executor.RegisterExtension(host);
            try
            {
                // The log shows the shared target asked first for this args, then the host target,
                // so the shared one declined it.
                AUIDragEventArgs byHost = new AUIDragEventArgs(log, new TestDisplayItem("target"), new DataObject("for host"), DragDropPosition.Inside);
                executor.DragOver(byHost);
                executor.Drop(byHost);
                // With no target item, only "shared:drop" follows, so the shared target handled it
                // and the host target was never asked.
                AUIDragEventArgs byShared = new AUIDragEventArgs(log, null, new DataObject("for shared"), DragDropPosition.Before);
                executor.Drop(byShared);

                Assert.True(byHost.Handled && byShared.Handled);
                Assert.Equal(new[] { "shared:over", "host:over", "shared:drop", "host:drop", "shared:drop" }, log.Calls);
            }
            finally
            {
                executor.UnregisterExtension(host);
            }
        }
    }
}
