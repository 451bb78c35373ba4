/*
 * Holds a plugin's ID, display label, image moniker and major/minor version as DataContract
 * members. Identity rests only on the plugin ID: Equals and GetHashCode ignore the label, moniker
 * and versions. ToString gives the display name, and Dump writes a few fields as indented lines
 * for debugging.
 */
using System.IO;
using System.Runtime.Serialization;

using RENRALIO.CCLObj;

namespace RENRALIO.ECSystem
{
	[DataContract]
	public class ECPluginIdentifier : IECDump
	{
		// Fields.
		private string m_pluginID;
		private string m_displayName;
		private string m_imageMoniker;
		private int m_versionMajor = -1;
		private int m_versionMinor = -1;
		
		public ECPluginIdentifier( string pluginID, string displayName, int versionMajor, int versionMinor )
		{
            m_pluginID = pluginID;
            m_displayName = displayName;
			m_versionMajor = versionMajor;
			m_versionMinor = versionMinor;
		}
		// accessors
		[DataMember]
		public string ECPluginID
		{
			get { return m_pluginID;}
			set { m_pluginID = value;}
		}

		[DataMember]
		public string DisplayLabel
		{
			get { return m_displayName;}
			set { m_displayName = value;}
		}

		/// <summary>
		/// Links to an associated image.
		/// </summary>
		[DataMember]
		public string ImageMoniker
		{
			get { return m_imageMoniker;}
			set { m_imageMoniker = value;}
		}

		[DataMember]
		public int VersionMajor
		{
			get { return m_versionMajor; }
			set { m_versionMajor = value; }
		}

		[DataMember]
		public int VersionMinor
		{
			get { return m_versionMinor; }
			set { m_versionMinor = value; }
		}

		/// <summary>
		///Dumps the object to a text writer for debugging. 
		/// </summary>
		public virtual void Dump( TextWriter writer, string indent )
		{
			// A null writer makes Dump do nothing, and a null indent is treated as no indentation.
			if( writer == null )
			{
				return;
			}
			if( indent == null )
			{
				indent = "";
			}

			writer.WriteLine( indent + "ID: " + m_pluginID );
			writer.WriteLine( indent + "DisplayName: " + m_displayName);
			// The version numbers are not included in the dump output.
			writer.WriteLine( indent + "ImageMoniker: " + m_imageMoniker );
		}

		/// <summary>
		/// Override the base class.
		/// </summary>
		public override string ToString()
		{
			// Returns the display name as is, so it can be null.
			return m_displayName;
		}

		/// <summary>
		/// Override the base class.
		/// </summary>
		public override bool Equals(object obj)
		{
            if (obj == null)
            {
                return false;
            }
            ECPluginIdentifier ECPlugID = obj as ECPluginIdentifier;
            // Any object that is not a plugin identifier is unequal, and so is a null ID on either
            // side. An instance whose ID is null does not even equal itself.
            if(ECPlugID==null || ECPlugID.ECPluginID==null || ECPluginID==null)
            {
                return false;
            }
            if (ECPlugID.ECPluginID == ECPluginID)
            {
                return true;
            }
            return false;
		}

		/// <summary>
		/// Override the base class.
		/// </summary>
		public override int GetHashCode()
		{
            // Hashes the same ID string that Equals compares, and gives 0 for a null ID, so equal
            // instances hash alike.
            return ECPluginID == null ? 0 : ECPluginID.GetHashCode();
		}
	}
}
