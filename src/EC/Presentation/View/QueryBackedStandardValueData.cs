/*
 * Holds the query, connection and display property name behind one standard-values list, and
 * caches the instances the query returns. Load runs the query through the persistence service,
 * appends every result to Instances, then marks the data loaded. The required flag is only stored
 * and reported.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;

using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Repository;
using System.Runtime.Serialization;

namespace RENRALIO.EC.Presentation.View
{
	/// <summary>
	/// Only the fields marked as data members are carried through serialization. A deserialized
	/// copy keeps its cached instances and flags but has no query or connection.
	/// </summary>
	[DataContract]
	internal class QueryBackedStandardValueData
	{
		ECQuery m_query = null;
		RepositoryConnection m_connection = null;

		[DataMember] private ArrayList m_instances = new ArrayList();
		[ DataMember ] string m_displayStringPropertyName = null;
		[ DataMember ] bool
            m_isRequired = true,
			m_isLoaded = false;

		public QueryBackedStandardValueData( RepositoryConnection connection, 
			ECQuery query,
			string displayStringPropertyName,
			bool bRequired )
		{
			m_connection = connection;
			m_query = query;
			m_displayStringPropertyName = displayStringPropertyName;
			m_isRequired = bRequired;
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

		public bool IsLoaded
		{
			get {return m_isLoaded;}
			set {m_isLoaded = value;}
		}
		public void Load()
		{
			ECQuerySettings querySettings = new ECQuerySettings()
			{
				PageSize = 1000
			};					

			// The results are disposed once enumeration ends. Load adds to Instances without
			// clearing it, so each call appends a full set of results.
			using (QueryResults queryResults = 
				PersistenceServiceFactory.GetService().ExecuteQuery(
				Connection, Query, querySettings))
			{
				foreach (ICCLInstance webInstance in 
					queryResults.ElementsInAllPages)
				{
					Instances.Add( webInstance );
				}
			}

			IsLoaded = true;
		}

		public bool IsRequired
		{
			get {return m_isRequired;}
		}
	}
}
