/*
 * Tests the process-wide ExtensionDirectory against the assemblies ecom.config lists, this test
 * assembly among them. The directory maps extension interfaces and abstract base classes to
 * implementing types. From that map it hands out types, shared instances kept one per type, and
 * private instances built anew on each call. The directory keeps its state for the life of the
 * process and is shared with every other test class. So the test that adds an implementation
 * removes it again, and tests that count events or registrations compare with a value read first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RENRALIO.ECSystem.Extensibility;
using Xunit;

namespace RENRALIO.Tests.ECSystem
{
    /// <summary>
    /// The ExtensionDirectory, initialized implicitly from the ecom.config beside the tests.
    /// </summary>
    public class ExtensionDirectoryTests
    {
        [Fact]
        public void LoadsTheConfiguredAssembliesAndHandsOutTheirExtensions()
        {
            // No Initialize call: the first use initializes the directory from ecom.config.
            Type[] types = ExtensionDirectory.GetImplementationsOf(typeof(ITestExtensionPoint));

            // Null would mean that no implementation is mapped for the interface, as for
            // IUnregisteredPoint below.
            Assert.NotNull(types);
            Assert.Contains(typeof(PlainExtension), types);
            // GetAssembly takes the simple assembly name, without .dll.
            Assert.Same(typeof(PlainExtension).Assembly, ExtensionDirectory.GetAssembly("Backend.Tests"));
            Assert.NotNull(ExtensionDirectory.GetAssembly("StandInRepository"));
            Assert.Contains(typeof(PlainExtension).Assembly, ExtensionDirectory.GetAssemblies().Cast<Assembly>());

            // The non-generic overload returns an array typed to the requested interface, which is
            // why the cast to ITestExtensionPoint[] holds.
            ITestExtensionPoint[] shared = (ITestExtensionPoint[])ExtensionDirectory.GetSharedImplementationsOf(typeof(ITestExtensionPoint));
            Assert.Contains(shared, e => e is PlainExtension);
        }

        [Fact]
        public void SharedInstancesAreSingletonsAndPrivateInstancesAreNew()
        {
            List<ITestExtensionPoint> shared = ExtensionDirectory.GetSharedImplementationsOf<ITestExtensionPoint>().ToList();
            List<ITestExtensionPoint> sharedAgain = ExtensionDirectory.GetSharedImplementationsOf<ITestExtensionPoint>().ToList();
            List<ITestExtensionPoint> privates = ExtensionDirectory.GetPrivateImplementationsOf<ITestExtensionPoint>().ToList();

            PlainExtension plain = shared.OfType<PlainExtension>().Single();
            // Two shared lookups return the same PlainExtension object, so shared instances are
            // kept between calls.
            Assert.Same(plain, sharedAgain.OfType<PlainExtension>().Single());
            // A lookup through the concrete class returns the instance stored for that type.
            Assert.Same(plain, ExtensionDirectory.GetSharedImplementationsOf<PlainExtension>().Single());

            PlainExtension privatePlain = privates.OfType<PlainExtension>().Single();
            Assert.NotSame(plain, privatePlain);
            // Each private lookup constructs a fresh object, distinct from the shared one and from
            // each other.
            Assert.NotSame(privatePlain, ExtensionDirectory.GetPrivateImplementationsOf<ITestExtensionPoint>().OfType<PlainExtension>().Single());

            // Both kinds leave out the types marked ConstructInstance = false; GetImplementationsOf lists them.
            Assert.DoesNotContain(shared, e => e is NotConstructedExtension);
            Assert.DoesNotContain(privates, e => e is NotConstructedExtension);
            Assert.Contains(typeof(NotConstructedExtension), ExtensionDirectory.GetImplementationsOf(typeof(ITestExtensionPoint)));

            // A concrete class that is no map key is its own implementation; an unknown interface has none.
            Assert.Single(ExtensionDirectory.GetPrivateImplementationsOf(typeof(UnregisteredClass)));
            Assert.Null(ExtensionDirectory.GetImplementationsOf(typeof(IUnregisteredPoint)));
            // For the unmapped interface the type lookup gives null, while the instance lookup
            // gives an empty sequence.
            Assert.Empty(ExtensionDirectory.GetSharedImplementationsOf(typeof(IUnregisteredPoint)));
        }

        [Fact]
        public void TypeSettingParametersBuildTheInstance()
        {
            List<ITestExtensionPoint> privates = ExtensionDirectory.GetPrivateImplementationsOf<ITestExtensionPoint>().ToList();

            // The TypeSetting label from ecom.config, configured, shows up in the built instance
            // as configured:3, for private and shared instances alike.
            Assert.Equal("configured:3", privates.OfType<ConfiguredExtension>().Single().Label);
            Assert.Equal("configured:3", ExtensionDirectory.GetSharedImplementationsOf<ITestExtensionPoint>().OfType<ConfiguredExtension>().Single().Label);
            // Parameters that match no constructor build nothing, and the type is left out.
            Assert.Contains(typeof(MismatchedExtension), ExtensionDirectory.GetImplementationsOf(typeof(ITestExtensionPoint)));
            Assert.DoesNotContain(privates, e => e is MismatchedExtension);
        }

        [Fact]
        public void InterfacesSuppressAndRestrictAreHonoured()
        {
            // Suppressed: the type registers under its other interfaces only.
            Assert.Contains(typeof(SuppressedExtension), ExtensionDirectory.GetImplementationsOf(typeof(ITestExtensionPoint)));
            // Null, not empty: the suppressed interface gets no map entry at all.
            Assert.Null(ExtensionDirectory.GetImplementationsOf(typeof(ISuppressedExtensionPoint)));

            // Restricted: the second Extension node registers the listed interface and no other one.
            Assert.Equal(new[] { typeof(RestrictedExtension) }, ExtensionDirectory.GetImplementationsOf(typeof(IRestrictedExtensionPoint)));
            // An interface the restriction does not list has no map entry, so the lookup gives
            // null.
            Assert.Null(ExtensionDirectory.GetImplementationsOf(typeof(IUnlistedExtensionPoint)));

            // Abstract base classes outside System are mapped like interfaces.
            Assert.Equal(new[] { typeof(DerivedExtension) }, ExtensionDirectory.GetImplementationsOf(typeof(TestExtensionBase)));
        }

        [Fact]
        public void StartupExtensionsAreBuiltAndLoadedWhileMapping()
        {
            // The instance is found through ILoadSharedInstanceOnStartup, and is already marked
            // Loaded the first time a test sees it.
            StartupExtension startup = ExtensionDirectory.GetSharedImplementationsOf<ILoadSharedInstanceOnStartup>().OfType<StartupExtension>().Single();

            Assert.True(startup.Loaded);
            // Looking it up by its own class yields that same shared object.
            Assert.Same(startup, ExtensionDirectory.GetSharedImplementationsOf<StartupExtension>().Single());
        }

        [Fact]
        public void InterfaceImplementationsCanBeAddedAndRemoved()
        {
            // Before the additions the pair is absent.
            Assert.False(ExtensionDirectory.ContainsInterfaceImplementation(typeof(IUnregisteredPoint), typeof(UnregisteredClass)));

            ExtensionDirectory.AddInterfaceImplementation(typeof(IUnregisteredPoint), typeof(UnregisteredClass));
            // Added twice on purpose: the type is still listed once afterwards.
            ExtensionDirectory.AddInterfaceImplementation(typeof(IUnregisteredPoint), typeof(UnregisteredClass));
            try
            {
                Assert.True(ExtensionDirectory.ContainsInterfaceImplementation(typeof(IUnregisteredPoint), typeof(UnregisteredClass)));
                Assert.Equal(new[] { typeof(UnregisteredClass) }, ExtensionDirectory.GetImplementationsOf(typeof(IUnregisteredPoint)));
                Assert.IsType<UnregisteredClass>(ExtensionDirectory.GetPrivateImplementationsOf<IUnregisteredPoint>().Single());
            }
            finally
            {
                // Removed in finally, so the shared directory again has no entry for this
                // interface, which the other tests expect.
                ExtensionDirectory.RemoveInterfaceImplementation(typeof(IUnregisteredPoint), typeof(UnregisteredClass));
            }

            Assert.False(ExtensionDirectory.ContainsInterfaceImplementation(typeof(IUnregisteredPoint), typeof(UnregisteredClass)));
            Assert.Null(ExtensionDirectory.GetImplementationsOf(typeof(IUnregisteredPoint)));
            // Removing what is not registered changes nothing.
            ExtensionDirectory.RemoveInterfaceImplementation(typeof(IUnregisteredPoint), typeof(UnregisteredClass));
            // The removal touched only its own entry; other mappings remain.
            Assert.Contains(typeof(PlainExtension), ExtensionDirectory.GetImplementationsOf(typeof(ITestExtensionPoint)));
        }

        [Fact]
        public void LoadExtensionRegistersAnAssemblyAndRefreshesSharedInstances()
        {
            // Registrations goes up by one for each LoadExtension call. The probe is shared across
            // tests, so its count is read first.
            RefreshProbe probe = ExtensionDirectory.GetSharedImplementationsOf<RefreshProbe>().Single();
            int before = probe.Registrations;
            // ThrowingPolicy serves only to reach the RENRALIO.Libraries assembly, which the
            // process has already loaded.
            Assembly libraries = typeof(RENRALIO.Exceptions.ThrowingPolicy).Assembly;

            // LoadExtension takes the file name and returns the Assembly object the process
            // already has for it.
            Assembly loaded = ExtensionDirectory.LoadExtension("RENRALIO.Libraries.dll");

            Assert.Same(libraries, loaded);
            Assert.Equal(before + 1, probe.Registrations);
            // The name lookup ignores case: renralio.libraries finds RENRALIO.Libraries.
            Assert.Same(libraries, ExtensionDirectory.GetAssembly("renralio.libraries"));
            Assert.Contains(libraries, ExtensionDirectory.GetAssemblies().Cast<Assembly>());

            // A missing assembly gives null; the shared instances are told all the same.
            Assert.Null(ExtensionDirectory.LoadExtension("NoSuchExtension.dll"));
            // The failed load still raised Registrations by one, to before + 2.
            Assert.Equal(before + 2, probe.Registrations);
        }

        [Fact]
        public void ShutdownRaisesItsEventAndKeepsTheMaps()
        {
            // DirectoryEventRecorder keeps the directory events in a static collection, so the
            // count before Shutdown is the baseline.
            int before = DirectoryEventRecorder.Events.OfType<ExtensionDirectoryShuttingDownEvent>().Count();

            ExtensionDirectory.Shutdown();

            Assert.Equal(before + 1, DirectoryEventRecorder.Events.OfType<ExtensionDirectoryShuttingDownEvent>().Count());
            // The shutdown event is the last one recorded.
            Assert.Equal(ExtensionDirectoryShuttingDownEvent.EVENTCODE, DirectoryEventRecorder.Events.Last().EventCode);
            // Shutdown closes the service hosts and tells the listeners; the maps stay as they are.
            Assert.Contains(typeof(PlainExtension), ExtensionDirectory.GetImplementationsOf(typeof(ITestExtensionPoint)));
            Assert.Same(ExtensionDirectory.GetSharedImplementationsOf<PlainExtension>().Single(),
                ExtensionDirectory.GetSharedImplementationsOf<ITestExtensionPoint>().OfType<PlainExtension>().Single());
        }

        [Fact]
        public void TheLoadedEventReachesTheGlobalEventHooks()
        {
            // Initialize may run after other tests have already used the directory. Single below
            // checks that exactly one loaded event was recorded.
            ExtensionDirectory.Initialize();

            ExtensionDirectoryLoadedEvent loaded = DirectoryEventRecorder.Events.OfType<ExtensionDirectoryLoadedEvent>().Single();
            Assert.Equal(ExtensionDirectoryLoadedEvent.EVENTCODE, loaded.EventCode);
            // The loaded event lists the assemblies loaded and the interfaces mapped.
            Assert.Contains(typeof(PlainExtension).Assembly, loaded.ExtensionAssemblies);
            Assert.Contains(typeof(ITestExtensionPoint), loaded.ExtensionInterfaces);
            // The global hook was registered once, although the directory asks for the hooks after every load.
            Assert.Single(EventHookManager.GetAllEventHookHandlers(ExtensionDirectoryEvent.APPLICATION).OfType<DirectoryEventRecorder>());
        }

        /// <summary>
        /// Has no map entry unless a test adds one; the lookups above that expect null or empty
        /// results rely on that.
        /// </summary>
        public interface IUnregisteredPoint
        {
        }

        public class UnregisteredClass : IUnregisteredPoint
        {
        }
    }
}
