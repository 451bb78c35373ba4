/*
 * Identifies a schema by name, major and minor version, full name and provider ID, and also holds
 * the located schema and a flag set when locating it failed. The two constructors fill the same
 * fields from opposite directions. One formats the full name from the parts, and the other parses
 * the parts out of a full name. Name, versions and full name are fixed after construction, while
 * the provider, the schema and the failure flag can be reassigned.
 */
using System;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Identifies a CCLan schema at a given key provider location.
    /// </summary>
    public class SchemaDescriptor
    {

        private string m_schemaName;
        private string m_schemaFullName;
        private int m_major;
        private int m_minor;
        private string m_provider;

        private ICCFWork m_schema;
        /// <summary>
        /// Starts false; neither constructor sets it, so it changes only through FailedToLocate.
        /// </summary>
        private bool m_failedToLocate;

        public SchemaDescriptor(string schemaName, int versionMajor, int versionMinor, string provider, ICCFWork schema) 
        {
            // A null or empty name throws ArgumentNullException; provider and schema may be null.
            if (string.IsNullOrEmpty(schemaName)) 
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("schemaName"));
            }

            m_schemaFullName = CCLObj.CCLObj.FormatFullCCLName(schemaName, versionMajor, versionMinor);
            m_schemaName = schemaName;
            m_major = versionMajor;
            m_minor = versionMinor;
            m_provider = provider;
            m_schema = schema;
        }

        public SchemaDescriptor(string schemaFullName, string provider, ICCFWork schema)
        {
            // schemaFullName goes straight to ParseFullCCLName, which fills the name and both
            // version numbers through out parameters; the full name is kept exactly as given.
            CCLObj.CCLObj.ParseFullCCLName(out m_schemaName, out m_major, out m_minor, schemaFullName);
            m_schemaFullName = schemaFullName;
            m_provider = provider;
            m_schema = schema;
        }

        public string Name
        {
            get { return m_schemaName; }
        }

        public string FullName
        {
            get { return m_schemaFullName; }
        }

        public int VersionMajor
        {
            get { return m_major; }
        }

        public int VersionMinor
        {
            get { return m_minor; }
        }

        public string ProviderID
        {
            get { return m_provider; }
            set { m_provider = value; }
        }

        public ICCFWork Schema
        {
            get { return m_schema; }
            set { m_schema = value; }
        }

        public bool FailedToLocate
        {
            get { return m_failedToLocate; }
            set { m_failedToLocate = value; }
        }
    }
}
