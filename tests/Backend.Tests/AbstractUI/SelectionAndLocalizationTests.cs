using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem.Extensibility;
using Xunit;

namespace RENRALIO.Tests.AbstractUI
{
    /// <summary>
    /// A7: the selection a view hands to its extensions, and localized strings answered by the
    /// shared AUILocalizationExtension implementations (the test-own ones through ecom.config).
    /// </summary>
    public class SelectionAndLocalizationTests
    {
        public SelectionAndLocalizationTests()
        {
            ExtensionDirectory.Initialize();
        }

        /// <summary>
        /// The adapter gives its items, count and first item; selecting instances narrows it to
        /// the items showing them; the selection source travels in a context bag.
        /// </summary>
        [Fact]
        public void SelectionCarriesItsItemsAndSource()
        {
            ICCLan widget = new CCLan("Widget", false);
            ICCLInstance kept = widget.CreateInstance();
            TestDisplayItem first = new TestDisplayItem("first") { ICCLInstance = widget.CreateInstance() };
            TestDisplayItem second = new TestDisplayItem("second") { ICCLInstance = kept };
            AUISelectionControlAdapter selection = new AUISelectionControlAdapter(new AUIDisplayItem[] { first, second });

            Assert.Equal(2, selection.SelectedDisplayItemsCount);
            Assert.Same(first, AUISelectionControlAdapter.GetFirstSelectedDisplayItem(selection));

            selection.SelectICCLInstances(new[] { kept });
            Assert.Equal(new AUIDisplayItem[] { second }, selection.SelectedDisplayItems.ToArray());
            Assert.Equal(1, selection.SelectedDisplayItemsCount);
            Assert.Null(AUISelectionControlAdapter.GetFirstSelectedDisplayItem(new AUISelectionControlAdapter(null)));

            IExtendedParameters context = ExtendedParameters.Create();
            AUISelectionSource source = new AUISelectionSource("tree", true);
            AUISelectionSource.SetIn(context, source);
            Assert.Same(source, AUISelectionSource.GetFrom(context));
        }

        /// <summary>
        /// The extension with the highest priority answers first; an empty or missing answer
        /// passes the key to the next one; a key nobody knows gives null.
        /// </summary>
        [Fact]
        public void LocalizationAnswersFromTheHighestPriorityExtensionThatKnowsTheKey()
        {
            Assert.Equal("high", AUILocalizationManager.GetString("AUITest.Both", null));
            Assert.Equal("low", AUILocalizationManager.GetString("AUITest.Empty", null));
            Assert.Equal("low", AUILocalizationManager.GetString("AUITest.LowOnly", null));
            Assert.Null(AUILocalizationManager.GetString("AUITest.Unknown", null));
        }
    }
}
