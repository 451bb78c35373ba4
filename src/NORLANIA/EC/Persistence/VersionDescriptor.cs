using System;
using System.IO;
using System.Windows.Forms;

using RENRALIO.CCLObj;

using RENRALIO.EC.Persistence;
using RENRALIO.Exceptions;

namespace NORLANIA.EC.Persistence
{
	/// <summary>
	/// Named-value accessor whose name type and value type are both VersionDescriptor.
	/// </summary>
	public class VersionDescriptorAccessor : RENRALIO.Collections.NamedValueAccessor<VersionDescriptor, VersionDescriptor>
	{
	}

	[Serializable()]
	public class VersionDescriptor 
	{
		// fields
		string          m_versionString;
		/// <summary>
		/// Kept as a string even though it is described as a number, so ordering is whatever string
		/// comparison gives.
		/// </summary>
		string          m_versionNumber;
		string			m_parentInstanceId;

		// constructors
		public VersionDescriptor()
		{
		}
		// accessors
		/// <summary>
		/// String representation of the version of the object user may use to manage
		/// version effectivity. It is not necessary unique and can NOT be used for 
		/// object indexing purpose.
		/// </summary>
		public string VersionString
		{
			get{ return m_versionString;}
			set{ m_versionString = value;}
		}

		/// <summary>
		/// Number representation of the version. This is a unique identifier of the
		/// object among all of its version objects.
		/// </summary>
		public string VersionNumber
		{
			get { return m_versionNumber; }
			set { m_versionNumber = value; }
		}

		/// <summary>
		/// This is the unique identifier of the parent object who owns the version
		/// object.
		/// </summary>
		public string ParentInstanceId
		{
			get { return m_parentInstanceId; }
			set { m_parentInstanceId = value; }
		}
	}

    internal static class FileHashGenerator
    {
        /// <summary>
        /// Returns an uppercase hex digest of the whole file, or throws; an empty result is never
        /// returned.
        /// </summary>
        public static string GetHash(string fullFileName, string hashName)
        {
            if (fullFileName == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("fullFileName"));
            }
            if (!File.Exists(fullFileName))
            {
                throw ThrowingPolicy.Apply(new FileNotFoundException("Can not generate hash because " + fullFileName + " does not exist."));
            }

            string hashValue = string.Empty;
            // Null, empty or "MD4" all select the built-in MD4, which hashes the file from offset
            // 0 with no header skipped.
            if ((hashName == null) || (hashName.Length == 0) || ("MD4" == hashName)) // set MD4 as default
            {
                hashValue = new NORLANIA.EC.Persistence.MD4(fullFileName).GetMd4Hash();
            }
            else
            {
                FileStream stream = null;
                try
                {
                    // Read sharing keeps other writers out, so the contents stay stable while
                    // hashing.
                    stream = new FileStream(fullFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    
                    // The algorithm is looked up by name through HashAlgorithm.Create, so any name
                    // it recognises works here.
                    byte[] hash = System.Security.Cryptography.HashAlgorithm.Create(hashName).ComputeHash(stream);

                    System.Text.StringBuilder hexString = new System.Text.StringBuilder();
                    foreach (byte b in hash)
                    {
                        // Two uppercase digits per byte, e.g. 0x0A becomes "0A", so a 16-byte
                        // digest gives 32 characters.
                        hexString.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:X2}", b));
                    }
                    hashValue = hexString.ToString();
                }
                catch (Exception e)
                {
                    // Errors here are logged rather than thrown; hashValue stays empty and the
                    // check after the block turns that into an EnvironmentalException.
                    Logger.Instance.error(e.ToString());
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
            if ((hashValue == null) || (hashValue.Length == 0))
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException("Failed to generate hash for file " + fullFileName));
            }
            return hashValue;
        }
    }
}
