namespace RENRALIO.EC.Plugin
{
    using RENRALIO.EC.Persistence;

    /// <summary>A persistence provider that supports presenters that visit the provider</summary>
    public interface IECPersistenceProviderVisitor : IECProviderVisitor
    {
        /// <summary>
        /// Entry point that is double-dispatched from the persistence provider's AcceptVisitor.
        /// </summary>
        void VisitPersistenceProvider(PersistenceProvider provider);
    }

    /// <summary>Visitor to be used with persistence and presentation providers</summary>
    public interface IECPresentationProviderVisitor : IECPersistenceProviderVisitor, IECProviderVisitor
    {
        /// <summary>Visitor used for abstract custom-property rendering</summary>
        void VisitContentProvider(ContentProvider provider);

        /// <summary>visitor for the navigation pane of the provider</summary>
        void VisitNavigationProvider(NavigationProvider provider);
        
        /// <summary>visitor for the image pane of the provider</summary>
        void VisitImageProvider(ImageProvider provider);
 
        /// <summary>visitor for the view pane of the provider</summary>
        void VisitViewProvider(ViewProvider provider);
    }
}
