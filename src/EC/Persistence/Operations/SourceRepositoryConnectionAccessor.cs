using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Collections;


namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>
    /// Used for accessing <see cref="SessionExtensionInvocationContext.ProviderContext"/>'s
    /// <see cref="ProviderContext.SourceRepositoryConnection"/> value, after casting it to extended
    /// type appropriately.
    /// </summary>
    public class SourceRepositoryConnectionAccessor : NamedValueAccessor<SourceRepositoryConnectionAccessor, RepositoryConnection>
    {
        #region Ordinal based constructors

        /// <summary>
        /// Constructs an ordinal based instance.
        /// </summary>
        public SourceRepositoryConnectionAccessor()
        {

        }            
        #endregion
    }
}
