using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Session;
using Xunit;

namespace RENRALIO.Tests.AbstractUI
{
    /// <summary>
    /// The command manager gathers the commands of the host's extensions and the shared ones
    /// (SharedCommands, listed through ecom.config) for an item, a selection and a column.
    /// </summary>
    public class CommandMenuTests
    {
        private readonly ECSession m_session;
        private readonly AUICommandManager m_manager;

        public CommandMenuTests()
        {
            ExtensionDirectory.Initialize();
            m_session = SessionManager.CreateSession(false, null);
            m_manager = AUICommandManager.GetInstance();
        }

        /// <summary>
        /// Host commands A (50), a separator and B (10) join the shared C (40) and D (30):
        /// highest priority first, the separator stays after A, a separator marks each change of
        /// extension, and separators never double.
        /// </summary>
        [Fact]
        public void ItemMenuJoinsHostAndSharedCommandsSortedWithSeparators()
        {
            HostCommands host = new HostCommands(() => Menus.Build("A", 50, "-", 0, "B", 10));
            Assert.True(m_manager.RegisterExtension((IAUICommandManagerExtension)host));
            try
            {
                AUICommandItemList menu = m_manager.GetCommandItems(m_session, new TestDisplayItem("item"), ExtendedParameters.Create());

                Assert.Equal(new[] { "A", "", "C", "D", "", "B" }, Menus.Labels(menu));
            }
            finally
            {
                m_manager.UnregisterExtension((IAUICommandManagerExtension)host);
            }
        }

        /// <summary>
        /// The selection menu follows the same rules as the item menu; the column menu keeps each
        /// extension's commands together, host first, with one separator between them and none
        /// at the end.
        /// </summary>
        [Fact]
        public void SelectionAndColumnMenusJoinHostAndSharedCommands()
        {
            HostCommands host = new HostCommands(() => Menus.Build("A", 50, "-", 0, "B", 10));
            HostCommands hostColumns = new HostCommands(() => Menus.Build("ColA", 0, "ColB", 0));
            m_manager.RegisterExtension((IAUIMultiItemCommandManagerExtension)host);
            m_manager.RegisterExtension((IAUIColumnCommandManagerExtension)hostColumns);
            try
            {
                AUISelectionControlAdapter selection = new AUISelectionControlAdapter(new AUIDisplayItem[] { new TestDisplayItem("one"), new TestDisplayItem("two") });

                Assert.Equal(new[] { "A", "", "C", "D", "", "B" }, Menus.Labels(m_manager.GetCommandItems(m_session, selection, ExtendedParameters.Create())));
                Assert.Equal(new[] { "ColA", "ColB", "", "ColC" }, Menus.Labels(m_manager.GetCommandItems(m_session, new TestColumn("Name"), ExtendedParameters.Create())));
            }
            finally
            {
                m_manager.UnregisterExtension((IAUIMultiItemCommandManagerExtension)host);
                m_manager.UnregisterExtension((IAUIColumnCommandManagerExtension)hostColumns);
            }
        }

        /// <summary>
        /// The host registering its own instance of a shared extension does not double its
        /// commands.
        /// </summary>
        [Fact]
        public void ItemMenuAsksEachExtensionOnce()
        {
            SharedCommands again = new SharedCommands();
            m_manager.RegisterExtension((IAUICommandManagerExtension)again);
            try
            {
                Assert.Equal(new[] { "C", "D" }, Menus.Labels(m_manager.GetCommandItems(m_session, new TestDisplayItem("item"), null)));
            }
            finally
            {
                m_manager.UnregisterExtension((IAUICommandManagerExtension)again);
            }
        }
    }
}
