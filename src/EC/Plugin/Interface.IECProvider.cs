namespace RENRALIO.EC.Plugin
{
    using RENRALIO.ECSystem;
    using RENRALIO.ECSystem.Session;

    /// <summary>A provider that belongs to a plugin and can be visited</summary>
    public interface IECProvider
    {
        /// <summary>Gets the identifier of the plugin the provider belongs to</summary>
        ECPluginIdentifier GetECPluginIdentifier(ECSession session);

        /// <summary>Gets the priority of the provider</summary>
        int Priority { get; }

        /// <summary>Lets the visitor visit the provider</summary>
        void AcceptVisitor(IECProviderVisitor visitor);
    }
}
