namespace RENRALIO.EC.AbstractUI
{
    using RENRALIO.Collections;

    /// <summary>
    /// This class defines the Selection Source.
    /// </summary>
    public class AUISelectionSource : NamedValueAccessor<AUISelectionSource,AUISelectionSource>
    {
	// constructors
		/// <summary>
		/// Initializes a new instance of the AUISelectionSource class.
		/// </summary>
	    public AUISelectionSource(string id, bool isSubSelection)
	    {
	        // Id is stored unchecked and fixed once constructed.
	        this.Id = id;
	        this.IsSubSelection = isSubSelection;
	    }
    
	// AUISelectionSource public properties
		/// <summary>
		/// Returns the Id.
		/// </summary>
	    public string Id { get; private set; }
    
		/// <summary>
		/// Returns whether it is a subselection.
		/// </summary>
	    public bool IsSubSelection { get; private set; }

    }	// End of AUISelectionSource class
}	// End of namespace
