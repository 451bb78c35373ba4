namespace RENRALIO.EC.Persistence
{
    /// <summary>Identifies the stage of an instance change that an event reports</summary>
    public enum InstanceChangedEventCode
    {
        /// <summary>
        /// Members are in declaration order, so their int values are 0, 1 and 2.
        /// </summary>
        InstanceChangePreview,
        InstanceChanged,
        InstanceChanging
    }
}
