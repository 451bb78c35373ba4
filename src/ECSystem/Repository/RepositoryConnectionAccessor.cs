namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// The name under which a repository connection is stored in a bag of named values, as
    /// <c>NamedValueAccessor&lt;RepositoryConnectionAccessor, RepositoryConnection&gt;</c>.
    /// </summary>
    public sealed class RepositoryConnectionAccessor
    {
    }
}
