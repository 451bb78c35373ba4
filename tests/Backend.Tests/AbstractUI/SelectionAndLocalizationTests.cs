using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem.Extensibility;
using Xunit;

namespace RENRALIO.Tests.AbstractUI
{
    /// <summary>
    /// The selection a view hands to its extensions, and localized strings answered by the
    /// shared AUILocalizationExtension implementations (the library's own and the test-own ones
    /// through ecom.config).
    /// </summary>
    public class SelectionAndLocalizationTests
    {
        public SelectionAndLocalizationTests()
        {
            ExtensionDirectory.Initialize();
        }

        /// <summary>
        /// The first selected item is the first the selection holds; an empty selection has none.
        /// </summary>
        [Fact]
        public void TheFirstSelectedItemIsTheFirstOfTheSelection()
        {
            TestDisplayItem first = new TestDisplayItem("first");
            AUISelectionControlAdapter selection = new AUISelectionControlAdapter(new AUIDisplayItem[] { first, new TestDisplayItem("second") });

            Assert.Same(first, AUISelectionControlAdapter.GetFirstSelectedDisplayItem(selection));
            Assert.Null(AUISelectionControlAdapter.GetFirstSelectedDisplayItem(new AUISelectionControlAdapter(null)));
        }

        /// <summary>
        /// The extension with the highest priority answers first; an empty or missing answer
        /// passes the key to the next one; a key nobody knows gives null. The library's own
        /// strings answer at the default priority.
        /// </summary>
        [Fact]
        public void LocalizationAnswersFromTheHighestPriorityExtensionThatKnowsTheKey()
        {
            Assert.Equal("Sort by:", AUILocalizationManager.GetString("SortBy_NoHTML", null));
            Assert.Equal("high", AUILocalizationManager.GetString("OR", null));
            Assert.Equal("high", AUILocalizationManager.GetString("AUITest.Both", null));
            Assert.Equal("low", AUILocalizationManager.GetString("AUITest.Empty", null));
            Assert.Equal("low", AUILocalizationManager.GetString("AUITest.LowOnly", null));
            Assert.Null(AUILocalizationManager.GetString("AUITest.Unknown", null));
        }
    }
}
