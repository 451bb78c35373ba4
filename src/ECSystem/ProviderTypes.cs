using System;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// Defines a set of values representing the different categories of providers supplied/subscribed-to
   /// by a plug-in.
   /// </summary>
   [Flags]
   public enum ProviderTypes
   {
      /// <summary>
      /// The RepositoryConnection provider.
      /// </summary>
      RepositoryConnection = 0x01,
      /// <summary>
      /// The Persistence provider.
      /// </summary>
      Persistence = 0x02,
      /// <summary>
      /// The View provider.
      /// </summary>
      View = 0x04,
      /// <summary>
      /// The Image provider.
      /// </summary>
      Image = 0x08,
      /// <summary>
      /// The Navigation provider.
      /// </summary>
      Navigation = 0x10,
      /// <summary>
      /// The Content provider.
      /// </summary>
      Content = 0x20,
      /// <summary>
      /// The Presentation group providers.
      /// </summary>
      Presentation = View | Image | Navigation | Content,
      /// <summary>
      /// The All providers.
      /// </summary>
      All = RepositoryConnection | View | Image | Navigation | Content | Persistence
   }
}
