namespace RENRALIO.CCLObj.Instance
{
    /// <summary>Handles a change of a property value of an instance.</summary>
    public delegate void ECPropertyValueChangedHandler(object sender, ECPropertyValueChangedEventArgs args);

    /// <summary>Handles a change of the number of elements of an array value of an instance.</summary>
    public delegate void ECArrayCountChangedHandler(object sender, ECArrayCountChangedEventArgs args);

    /// <summary>Handles an event about a relationship.</summary>
    public delegate void CCLRelationshipInstanceEventHandler(object sender, ICCLRelationshipInstanceEventArgs args);
}
