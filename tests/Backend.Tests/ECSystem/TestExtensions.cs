using System.Collections.Generic;
using RENRALIO.ECSystem.Extensibility;

namespace RENRALIO.Tests.ECSystem
{
    // Test-own extension points and [ECExtension] classes that ecom.config brings in through its
    // Extension nodes for Backend.Tests.dll (see the Interfaces and TypeSetting entries there).

    /// <summary>
    /// An extension point of the tests; its implementations are found through ExtensionDirectory.
    /// </summary>
    public interface ITestExtensionPoint
    {
        /// <summary>
        /// A text telling how the instance was built.
        /// </summary>
        string Label { get; }
    }

    /// <summary>
    /// Suppressed in ecom.config for Backend.Tests.dll.
    /// </summary>
    public interface ISuppressedExtensionPoint
    {
    }

    /// <summary>
    /// Listed by the restricting Extension node of ecom.config (and suppressed by the other one).
    /// </summary>
    public interface IRestrictedExtensionPoint
    {
    }

    /// <summary>
    /// Not listed by the restricting Extension node of ecom.config (and suppressed by the other one).
    /// </summary>
    public interface IUnlistedExtensionPoint
    {
    }

    /// <summary>
    /// An abstract extension point: implementations register under abstract base classes too.
    /// </summary>
    public abstract class TestExtensionBase
    {
    }

    [ECExtension]
    public class PlainExtension : ITestExtensionPoint
    {
        public string Label
        {
            get { return "plain"; }
        }
    }

    /// <summary>
    /// Built from its TypeSetting Parameters in ecom.config; it has no parameterless constructor.
    /// </summary>
    [ECExtension]
    public class ConfiguredExtension : ITestExtensionPoint
    {
        private readonly string m_label;

        public ConfiguredExtension(string label, int size)
        {
            m_label = label + ":" + size;
        }

        public string Label
        {
            get { return m_label; }
        }
    }

    /// <summary>
    /// Its TypeSetting in ecom.config names a parameter no constructor has, so it is never built.
    /// </summary>
    [ECExtension]
    public class MismatchedExtension : ITestExtensionPoint
    {
        public MismatchedExtension(string label)
        {
        }

        public string Label
        {
            get { return "mismatched"; }
        }
    }

    [ECExtension(ConstructInstance = false)]
    public class NotConstructedExtension : ITestExtensionPoint
    {
        public string Label
        {
            get { return "not constructed"; }
        }
    }

    [ECExtension]
    public class DerivedExtension : TestExtensionBase
    {
    }

    [ECExtension]
    public class SuppressedExtension : ITestExtensionPoint, ISuppressedExtensionPoint
    {
        public string Label
        {
            get { return "suppressed"; }
        }
    }

    [ECExtension]
    public class RestrictedExtension : IRestrictedExtensionPoint, IUnlistedExtensionPoint
    {
    }

    /// <summary>
    /// Built while its assembly is mapped; OnLoaded marks the instance.
    /// </summary>
    [ECExtension]
    public class StartupExtension : ILoadSharedInstanceOnStartup
    {
        public bool Loaded { get; private set; }

        public void OnLoaded()
        {
            Loaded = true;
        }
    }

    /// <summary>
    /// Counts the extension registrations it is told about.
    /// </summary>
    [ECExtension]
    public class RefreshProbe : IRefreshOnExtensionRegistration
    {
        public int Registrations { get; private set; }

        public void OnExtensionRegistered()
        {
            ++Registrations;
        }
    }

    /// <summary>
    /// A global event hook (a shared IEventHookHandler extension) that records the events of the
    /// ExtensionDirectory, from the loaded event of the initialization on.
    /// </summary>
    [ECExtension]
    public class DirectoryEventRecorder : IEventHookHandler
    {
        private static readonly List<ExtensionDirectoryEvent> s_events = new List<ExtensionDirectoryEvent>();

        public static IList<ExtensionDirectoryEvent> Events
        {
            get { return s_events; }
        }

        public string[] ApplicationTypes
        {
            get { return new string[] { ExtensionDirectoryEvent.APPLICATION }; }
        }

        public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
        {
            ExtensionDirectoryEvent directoryEvent = args as ExtensionDirectoryEvent;
            if (directoryEvent != null && directoryEvent.EventCode == hookCode)
            {
                s_events.Add(directoryEvent);
            }
            return true;
        }
    }
}
