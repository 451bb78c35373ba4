namespace RENRALIO.EC.AbstractUI
{
	using System.Collections.Generic;
	using System.Linq;
	using RENRALIO.CCLObj.Instance;

	/// <summary>
	/// Default adapter class implementing ISelectionControl.
	/// </summary>
	/// <see cref="IAUISelectionControl"/>
	public class AUISelectionControlAdapter : IAUISelectionControl
	{
	// constructors
		/// <summary>
		/// Creates a new instance of the <see cref="AUISelectionControlAdapter"/> class.
		/// </summary>
		public AUISelectionControlAdapter(IEnumerable<AUIDisplayItem> displayItems)
		    : this(displayItems, displayItems != null ? displayItems.Count() : 0)
        {}

		/// <summary>
		/// Creates a new instance of the <see cref="AUISelectionControlAdapter"/> class.
		/// </summary>
		public AUISelectionControlAdapter(IEnumerable<AUIDisplayItem> displayItems,int itemsCount)
		{
            // The enumerable is stored, not copied; for a lazy source it is enumerated again on
            // each use.
            this.SelectedDisplayItems = displayItems;
		    // The count is trusted as given, so it can differ from the real number of items. The
		    // one-argument constructor counts them, using 0 for null.
		    this.SelectedDisplayItemsCount = itemsCount;
        }

	// AUISelectionControlAdapter public properties
		/// <summary>
		/// Returns a collection of selected <seealso cref="AUIDisplayItem"/>.
		/// </summary>
		public IEnumerable<AUIDisplayItem> SelectedDisplayItems { get; private set; }

		/// <summary>
		/// Returns the count of selected <seealso cref="AUIDisplayItem"/>.
		/// </summary>
		public int SelectedDisplayItemsCount { get; private set; }

    // AUISelectionControlAdapter public methods
		/// <summary>
		/// Narrows the selection to the display items whose instance is one of the given instances.
		/// </summary>
		/// <param name="instances">the instances to keep selected.</param>
		public void SelectICCLInstances(IEnumerable<ICCLInstance> instances)
		{
			List<ICCLInstance> wanted = instances != null ? instances.ToList() : new List<ICCLInstance>();
			List<AUIDisplayItem> selected = new List<AUIDisplayItem>();
			if ( this.SelectedDisplayItems != null )
			{
				selected.AddRange(this.SelectedDisplayItems.Where(item => item != null && wanted.Contains(item.ICCLInstance)));
			}

			this.SelectedDisplayItems = selected;
			this.SelectedDisplayItemsCount = selected.Count;
		}

    // AUISelectionControlAdapter public static methods
		/// <summary>
		/// Gets the first available display item selected.
		/// </summary>
		/// <param name="selectionControl">the selection control to look into.</param>
		/// <returns>the first selected display item, or null if there is none.</returns>
		public static AUIDisplayItem GetFirstSelectedDisplayItem(IAUISelectionControl selectionControl)
		{
			// Null when the control or its item collection is null, or the collection is empty.
			AUIDisplayItem retVal = null;
			
			if ( selectionControl != null && selectionControl.SelectedDisplayItems != null )
			{
				foreach ( var item in selectionControl.SelectedDisplayItems )
				{
					// Takes only the first element, so a lazy sequence is read just once.
					retVal = item;
					break;
				}
			}

		    return retVal;
		}
    }	// End of AUISelectionControlAdapter class
}	// End of namespace
