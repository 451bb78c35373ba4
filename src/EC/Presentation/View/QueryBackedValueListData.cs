/*
 * Backs one query-driven value list. It keeps the query and connection, plus the names of the
 * properties that supply each entry's value and display text, and caches the query's result
 * instances. Load runs the query, appends each result to Instances and sets IsLoaded, which the
 * value-list count callback checks so the query runs only on first access.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;

using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.Presentation.View
{
	internal class QueryBackedValueListData
	{
		ECQuery m_query = null;
		RepositoryConnection m_connection = null;
		ArrayList m_instances = new ArrayList();
		string m_valuePropertyName = null;
		string m_displayStringPropertyName = null;
		bool m_isLoaded = false;

		public QueryBackedValueListData( RepositoryConnection connection, 
			ECQuery query,
			string valuePropertyName,
			string displayStringPropertyName )
		{
			m_connection = connection;
			m_query = query;
			m_valuePropertyName = valuePropertyName;
			m_displayStringPropertyName = displayStringPropertyName;
		}

		public ECQuery Query
		{
			get {return m_query;}
		}

		public ArrayList Instances
		{
			get {return m_instances;}
		}

		public RepositoryConnection Connection
		{
			get {return m_connection;}
		}

		public string DisplayStringPropertyName
		{
			get {return m_displayStringPropertyName;}
		}

		public string ValuePropertyName
		{
			get {return m_valuePropertyName;}
		}

		public bool IsLoaded
		{
			get {return m_isLoaded;}
			set {m_isLoaded = value;}
		}

		public void Load()
		{
			// The page size is fixed at 1000, and the list takes whatever ElementsInAllPages
			// yields.
			ECQuerySettings querySettings = new ECQuerySettings()
			{
				PageSize = 1000
			};					

			using (QueryResults queryResults = 
				PersistenceServiceFactory.GetService().ExecuteQuery( 
				Connection, Query, querySettings))
			{
				// If enumeration throws, IsLoaded stays false, while the instances already
				// appended remain in the list.
				foreach (ICCLInstance webInstance in 
					queryResults.ElementsInAllPages)
				{
					Instances.Add( webInstance );
				}

				// This prevents the this value list from being loaded the next time around
				IsLoaded = true;
			}
		}
	}
}
