using System.Linq;
using RENRALIO.ECSystem;

namespace RENRALIO.EC.Plugin
{
   /// <summary>
   /// This interface provides a way to differentiate providers created for one plug-in from those
   /// created for the next.
   /// </summary>
   public interface IECProviderVisitor
   {
      /// <summary>
      /// Visit a <see cref="RepositoryConnectionProvider"/>.
      /// </summary>
      /// <param name="provider"> The provider being visited. </param>
      void VisitRepositoryConnectionProvider(RepositoryConnectionProvider provider);

      /// <summary>
      /// Visits any type of provider that has no dedicated visit method.
      /// </summary>
      /// <typeparam name="TServicePolicy"> The type of ECPolicy that the provider observes </typeparam>
      /// <param name="provider"> The provide being visited. </param>
      void CatchUnknown<TServicePolicy>(ECProvider<TServicePolicy> provider) where TServicePolicy : ECPolicy, new();
   }
}
