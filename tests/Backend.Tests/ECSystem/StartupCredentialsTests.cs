/*
 * Reads the StartupCredentials section of ecom.config through the two GetStartupCredentials
 * overloads: one looks up a single plug-in id and gives null where none matches, the other gives
 * every usable entry keyed by plug-in id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRALIO.ECSystem.Configuration;
using Xunit;

namespace RENRALIO.Tests.ECSystem
{
    /// <summary>
    /// The StartupCredentials section of ecom.config.
    /// </summary>
    public class StartupCredentialsTests
    {
        [Fact]
        public void GivesTheCredentialsOfAPlugin()
        {
            StartupCredentials credentials = StartupCredentials.GetStartupCredentials("StandInRepository");

            Assert.Equal("StandInRepository", credentials.PluginId);
            // The first of two entries for one plug-in counts.
            Assert.Equal("SampleRepository", credentials.Location);
            // The fields keep the order of the configuration entry.
            Assert.Equal(new[] { "User", "Password" }, credentials.ConnectionInfo.Fields.Select(f => f.ID));
            Assert.Equal(new[] { "tester", "secret" }, credentials.ConnectionInfo.Fields.Select(f => f.Value));
        }

        [Fact]
        public void ListsAllCredentialsAndRejectsBadIds()
        {
            Dictionary<string, StartupCredentials> all = StartupCredentials.GetStartupCredentials();

            // Entries without providerID are skipped; one without fields has no ConnectionInfo.
            Assert.Equal(new[] { "StandInRepository", "WithoutFields" }, all.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal("elsewhere", all["WithoutFields"].Location);
            // No fields means a null ConnectionInfo, not an empty one.
            Assert.Null(all["WithoutFields"].ConnectionInfo);

            Assert.Null(StartupCredentials.GetStartupCredentials("NoSuchPlugin"));
            // Lookup is case-sensitive: the lower-case id matches nothing.
            Assert.Null(StartupCredentials.GetStartupCredentials("standinrepository"));
            Assert.Throws<ArgumentNullException>(() => StartupCredentials.GetStartupCredentials(null));
            // A null or blank id throws rather than giving null.
            Assert.Throws<ArgumentException>(() => StartupCredentials.GetStartupCredentials(" "));
        }
    }
}
