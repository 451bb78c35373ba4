using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.Tests.AbstractUI
{
    /// <summary>
    /// A display item of the tests; the shared test extensions answer only for these.
    /// </summary>
    public class TestDisplayItem : AUIDisplayItem
    {
        public TestDisplayItem(string label)
        {
            Label = label;
        }
    }

    /// <summary>
    /// A column of the tests; the shared column commands answer only for these.
    /// </summary>
    public class TestColumn : AUIColumn
    {
        public TestColumn(string name) : base(name, name, true, false, true, typeof(string))
        {
        }
    }

    /// <summary>
    /// Builds command lists: a label with a priority, or "-" for a separator.
    /// </summary>
    public static class Menus
    {
        public static AUICommandItemList Build(params object[] labelsAndPriorities)
        {
            AUICommandItemList list = new AUICommandItemList("Test", "");
            for (int i = 0; i < labelsAndPriorities.Length; i += 2)
            {
                string label = (string)labelsAndPriorities[i];
                AUICommandItem item = label == "-" ? new AuiCommandSeparator() : new AUICommandItem(label, label, "");
                item.Priority = (int)labelsAndPriorities[i + 1];
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// The labels of a menu in order; separators read as "".
        /// </summary>
        public static string[] Labels(AUICommandItemList menu)
        {
            return menu == null ? null : menu.Cast<AUICommandItem>().Select(c => c.Label).ToArray();
        }
    }

    /// <summary>
    /// Command extension a host registers with the command manager for all three kinds of menu.
    /// </summary>
    public class HostCommands : IAUICommandManagerExtension, IAUIMultiItemCommandManagerExtension, IAUIColumnCommandManagerExtension
    {
        private readonly Func<AUICommandItemList> m_build;

        public HostCommands(Func<AUICommandItemList> build)
        {
            m_build = build;
        }

        public AUICommandItemList GetCommandItems(ECSession session, AUIDisplayItem displayItem, IExtendedParameters context)
        {
            return m_build();
        }

        public AUICommandItemList GetCommandItems(ECSession session, IAUISelectionControl selectionControl, IExtendedParameters context)
        {
            return m_build();
        }

        public AUICommandItemList GetCommandItems(ECSession session, AUIColumn column, IExtendedParameters context)
        {
            return m_build();
        }
    }

    /// <summary>
    /// Shared command extension found through ecom.config: C (40) and D (30) for a test item or a
    /// selection of test items, ColC for a test column.
    /// </summary>
    [ECExtension]
    public class SharedCommands : IAUICommandManagerExtension, IAUIMultiItemCommandManagerExtension, IAUIColumnCommandManagerExtension
    {
        public AUICommandItemList GetCommandItems(ECSession session, AUIDisplayItem displayItem, IExtendedParameters context)
        {
            return displayItem is TestDisplayItem ? Menus.Build("C", 40, "D", 30) : null;
        }

        public AUICommandItemList GetCommandItems(ECSession session, IAUISelectionControl selectionControl, IExtendedParameters context)
        {
            return AUISelectionControlAdapter.GetFirstSelectedDisplayItem(selectionControl) is TestDisplayItem
                ? Menus.Build("C", 40, "D", 30) : null;
        }

        public AUICommandItemList GetCommandItems(ECSession session, AUIColumn column, IExtendedParameters context)
        {
            return column is TestColumn ? Menus.Build("ColC", 0) : null;
        }
    }

    /// <summary>
    /// Records the calls a test extension receives, as "name:call".
    /// </summary>
    public class CallLog
    {
        public readonly List<string> Calls = new List<string>();
    }

    /// <summary>
    /// Clipboard extension of the tests.
    /// </summary>
    public class RecordingClipboard : IAUIClipboardExtension
    {
        private readonly string m_name;
        private readonly CallLog m_log;

        public RecordingClipboard(string name, CallLog log)
        {
            m_name = name;
            m_log = log;
        }

        public void OnCut(ClipboardEventArgs args) { m_log.Calls.Add(m_name + ":cut:" + args.Source); }
        public void OnCopy(ClipboardEventArgs args) { m_log.Calls.Add(m_name + ":copy:" + args.Source); }
        public void OnPaste(ClipboardEventArgs args) { m_log.Calls.Add(m_name + ":paste:" + args.Source); }
    }

    /// <summary>
    /// Drag-and-drop executor: it acts only on a drag whose context holds a CallLog under "log",
    /// and gives a data object when its name is the context's "giver".
    /// </summary>
    public class RecordingDragExecutor : IAUIDragNDropExecutor
    {
        private readonly string m_name;

        public RecordingDragExecutor(string name)
        {
            m_name = name;
        }

        private void Record(Hashtable context, string call)
        {
            CallLog log = context["log"] as CallLog;
            if (log != null) log.Calls.Add(m_name + ":" + call);
        }

        public IDataObject ExecuteCommand(ECSession session, Hashtable args, Hashtable context)
        {
            Record(context, "execute");
            return m_name.Equals(context["giver"]) ? new DataObject(m_name) : null;
        }

        public void DragDrop(ECSession session, Hashtable context, DragEventArgs eventArgs) { Record(context, "drop"); }
        public void DragEnter(ECSession session, Hashtable context, DragEventArgs eventArgs) { Record(context, "enter"); }
        public void DragLeave(ECSession session, Hashtable context, EventArgs eventArgs) { Record(context, "leave"); }
        public void DragOver(ECSession session, Hashtable context, DragEventArgs eventArgs) { Record(context, "over"); }
        public void GiveFeedback(ECSession session, Hashtable context, GiveFeedbackEventArgs eventArgs) { Record(context, "feedback"); }
        public void QueryContinueDrag(ECSession session, Hashtable context, QueryContinueDragEventArgs eventArgs) { Record(context, "continue"); }
    }

    /// <summary>
    /// The drag-and-drop executor the extension directory shares.
    /// </summary>
    [ECExtension]
    public class SharedDragExecutor : RecordingDragExecutor
    {
        public SharedDragExecutor() : base("shared")
        {
        }
    }

    /// <summary>
    /// Drop target: it acts only on a drop whose target object is a CallLog, and marks the drop
    /// handled when its name is in the data object's text.
    /// </summary>
    public class RecordingDropTarget : RENRALIO.EC.AbstractUI.IDropTarget
    {
        private readonly string m_name;

        public RecordingDropTarget(string name)
        {
            m_name = name;
        }

        private void Handle(AUIDragEventArgs args, string call)
        {
            CallLog log = args.TargetObject as CallLog;
            if (log == null) return;
            log.Calls.Add(m_name + ":" + call);
            args.Handled = ((string)args.Data.GetData(typeof(string))).Contains(m_name);
        }

        public void DragOver(AUIDragEventArgs args) { Handle(args, "over"); }
        public void Drop(AUIDragEventArgs args) { Handle(args, "drop"); }
    }

    /// <summary>
    /// The drop target the extension directory shares.
    /// </summary>
    [ECExtension]
    public class SharedDropTarget : RecordingDropTarget
    {
        public SharedDropTarget() : base("shared")
        {
        }
    }

    /// <summary>
    /// Localized strings of the tests at a low priority.
    /// </summary>
    [ECExtension]
    public class LowPriorityStrings : AUILocalizationExtension
    {
        public override int Priority { get { return 10; } }

        public override string GetString(string key, IExtendedParameters extendedParameters)
        {
            return key.StartsWith("AUITest.", StringComparison.Ordinal) && key != "AUITest.Unknown" ? "low" : null;
        }
    }

    /// <summary>
    /// Localized strings of the tests at a high priority: it knows "AUITest.Both" and the
    /// library's key "OR", and answers "AUITest.Empty" with an empty string.
    /// </summary>
    [ECExtension]
    public class HighPriorityStrings : AUILocalizationExtension
    {
        public override int Priority { get { return 2000; } }

        public override string GetString(string key, IExtendedParameters extendedParameters)
        {
            if (key == "AUITest.Both" || key == "OR") return "high";
            if (key == "AUITest.Empty") return "";
            return null;
        }
    }
}
