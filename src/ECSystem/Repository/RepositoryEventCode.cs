namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// The event codes of the <see cref="RepositoryEvent"/>s.
    /// </summary>
    public enum RepositoryEventCode
    {
        /// <summary>
        /// A repository connection has been opened; see <see cref="OpenConnectionPostEvent"/>.
        /// </summary>
        OpenConnectionPost = 0,

        /// <summary>
        /// A repository connection has been closed; see <see cref="CloseConnectionPostEvent"/>.
        /// </summary>
        CloseConnectionPost = 1,

        /// <summary>
        /// A repository connection starts to refresh its cached data; see
        /// <see cref="RefreshConnectionStartedEvent"/>.
        /// </summary>
        RefreshConnectionStarted = 2
    }
}
