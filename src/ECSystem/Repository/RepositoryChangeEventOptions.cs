/*
 * Keeps per-connection settings for repository change notifications in the connection's extended
 * data, creating them on the first request so later calls reuse the stored instance. Option values
 * are held per id in a dictionary, and the aggregate listening flag is derived from all of them.
 */
using System.Collections.Generic;
using RENRALIO.Collections;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem.Repository
{
   /// <summary>
   /// User specific options to manage notifications on Repository change events
   /// </summary>
   public class RepositoryChangeEventOptions : NamedValueAccessor<RepositoryChangeEventOptions, RepositoryChangeEventOptions>
   {
      #region Low level interface

      /// <summary>
      /// Maps each id to its own option values, and the listening flag below reads across all
      /// entries.
      /// </summary>
      IDictionary<string, RepositoryChangeEventOptionsValues> m_optionsById;

      #endregion

      /// <summary>
      /// Private, so instances come only from GetRepositoryChangeEventOptions, which attaches them
      /// to a connection.
      /// </summary>
      private RepositoryChangeEventOptions()
      {
         m_optionsById = new Dictionary<string, RepositoryChangeEventOptionsValues>();
      }

      #region High level interface

      public bool ListenToRepositoryChangeEvents
      {
         // True as soon as one entry listens, so values {false, true} give true; with no entries
         // the result is false.
         get
         {
            if (m_optionsById.Keys.Count > 0)
            {
               foreach (var eachOption in m_optionsById.Values)
               {
                  if (eachOption.ListenToRepositoryChangeEvents)
                     return true;
               }
            }

            return false;
         }
      }

      #endregion

      #region Static interface

      #region RepositoryChangeEventOptions

      /// <summary>
      /// Gets the RepositoryChangeEventOptions instance stored in the RepositoryConnection extended data 
      /// and creates it if required.
      /// </summary>
      public static RepositoryChangeEventOptions GetRepositoryChangeEventOptions(RepositoryConnection repositoryConnection)
      {
         if (repositoryConnection == null) throw ThrowingPolicy.Apply(new System.ArgumentNullException("repositoryConnection"));

         RepositoryChangeEventOptions options = null;
         // options stays null here when nothing has been stored on this connection yet.
         TryGetFrom(repositoryConnection.ExtendedData, out options);

         // Casting to object forces a reference comparison, bypassing any overloaded equality
         // operator.
         if ((object)options == null)
         {
            options = new RepositoryChangeEventOptions();
            // Storing the new instance makes later calls on the same connection return it instead
            // of creating another.
            SetIn(repositoryConnection.ExtendedDataValueSetter, options);
         }

         return options;
      }

      #endregion

      #endregion
   }
}
