namespace RENRALIO.CCLObj.UI
{
    /// <summary>
    /// Describes an element of an array property as a property pane shows it. The type converters
    /// are given the descriptor of the element they convert, or null for a value shown on its own.
    /// </summary>
    public class ECEnumerablePropertyDescriptor
    {
    }
}
