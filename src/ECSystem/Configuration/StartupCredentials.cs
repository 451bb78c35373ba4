/*
 * Reads startup credentials from the StartupCredentials element of the configuration that
 * ConfigurationRoot loaded: each Credential child with a providerID attribute becomes one object
 * holding that ID, an optional location and, if it has Field children, a ConnectionInfo built from
 * their names and texts. Both public lookups go through one filtered parser, which returns null
 * when no StartupCredentials element exists and otherwise a dictionary keyed by provider ID in
 * which the first Credential for an ID wins. Objects are made only by that parser, so their
 * properties are read-only outside it.
 */
using System;
using System.Collections.Generic;

using System.Xml;

using RENRALIO.ECSystem.Repository;

namespace RENRALIO.ECSystem.Configuration
{
    /// <summary>
    /// Holds credentials that are used when launching the System Viewer.
    /// </summary>
    public class StartupCredentials
    {        
        /// <summary>
        /// Gets the plugin ID the credentials belong to.
        /// </summary>
        public string PluginId
        {
            get; private set;
        }

        public string Location
        {
            get; private set;
        }

        /// <summary>
        /// Stays null when the Credential element has no Field children.
        /// </summary>
        public ConnectionInfo ConnectionInfo
        {
            get; private set;
        }

        private StartupCredentials()
        {
        }

        /// <summary>
        /// Gets the <see cref="StartupCredentials"/> for a particular plugin ID. 
        /// </summary>
        /// <param name="pluginId">pluginId of requested credentials</param>
        /// <returns>The credentials if credentials exist for the particular plugin ID, 
        /// <see langword="null"/> otherwise.</returns>
        public static StartupCredentials GetStartupCredentials(string pluginId) // throws ArgumentException
        {
            if (pluginId == null)
            {
                throw new ArgumentNullException("pluginId");
            }
            // Null is rejected above, so this catches only empty and all-whitespace IDs such as "
            // ".
            if (string.IsNullOrWhiteSpace(pluginId))
            {
                throw new ArgumentException("Given value may not be an empty string", "pluginId");
            }

            // Filtering by ID means the dictionary holds at most this one entry, so the lookup
            // below either finds it or returns null.
            Dictionary<string, StartupCredentials> credentials = GetStartupCredentialsFiltered(pluginId);

            if (credentials == null)
            {
                return null;
            }
            else
            {
                if (credentials.ContainsKey(pluginId))
                {
                    return credentials[pluginId];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets all <see cref="StartupCredentials"/> in the list. Watch out for passwords.
        /// </summary>
        /// <returns>A dictionary of all <see cref="StartupCredentials"/> found keyed by pluginId, 0 length dictionary
        /// if nothing was found, or <see langword="null"/> if the config file is empty.
        /// </returns>
        public static Dictionary<string, StartupCredentials> GetStartupCredentials()
        {
            // Null as the filter keeps every credential.
            return GetStartupCredentialsFiltered(null);
        }

        private static Dictionary<string, StartupCredentials> GetStartupCredentialsFiltered(string pluginId)
        {
            Dictionary<string, StartupCredentials> startupCredentials = new Dictionary<string, StartupCredentials>();
            // The leading // makes the XPath search the whole document that holds the
            // configuration root and take the first match; SelectNode gives null when no root is
            // loaded, which the cast below passes on as a null result.
            XmlNode node = ConfigurationRoot.SelectNode("//StartupCredentials");

            XmlElement startupCredentialsElement = node as XmlElement;

            if (startupCredentialsElement == null)
            {
                return null;
            }


            foreach (XmlNode credentialNode in startupCredentialsElement.SelectNodes("Credential"))
            {
                XmlElement credentialElement = credentialNode as XmlElement;

                if (credentialNode != null)
                {
                    StartupCredentials credential = new StartupCredentials();

                    if (credentialElement.HasAttribute("providerID"))
                    {
                        credential.PluginId = credentialElement.Attributes["providerID"].Value;

                        // A repeated providerID is skipped, so with two Credential elements for ID
                        // A the first one is kept; when filtering, other IDs never enter the
                        // dictionary and so never block a match.
                        if (!startupCredentials.ContainsKey(credential.PluginId))
                        {
                            if (pluginId == null || credential.PluginId == pluginId)
                            {
                                if (credentialElement.HasAttribute("location"))
                                {
                                    credential.Location = credentialElement.Attributes["location"].Value;
                                }

                                List<ConnectionFieldInfo> connectionFields = new List<ConnectionFieldInfo>();

                                foreach (XmlElement fieldElement in credentialNode.SelectNodes("Field"))
                                {
                                    ConnectionFieldInfo field = new ConnectionFieldInfo();

                                    // A Field without a name attribute still gets its inner text
                                    // stored, with its ID left at the default.
                                    if (fieldElement.HasAttribute("name"))
                                    {
                                        field.ID = fieldElement.Attributes["name"].Value;
                                    }

                                    field.Value = fieldElement.InnerText;
                                    connectionFields.Add(field);
                                }

                                if (connectionFields.Count > 0)
                                {
                                    ConnectionInfo info = new ConnectionInfo(connectionFields.Count);
                                    info.Fields = connectionFields.ToArray();

                                    credential.ConnectionInfo = info;
                                }

                                startupCredentials.Add(credential.PluginId, credential);
                            }
                        }
                    }
                }
            }

            return startupCredentials;
        }
    }
}
