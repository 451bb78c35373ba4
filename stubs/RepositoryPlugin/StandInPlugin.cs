// Part of the stand-in repository plug-in: the identity its providers share.
using RENRALIO.ECSystem;

namespace StandInRepository
{
    /// <summary>
    /// The identity of the stand-in repository plug-in, which every one of its providers reports.
    /// </summary>
    internal static class StandInPlugin
    {
        /// <summary>
        /// The plug-in ID, which repository identifiers and connections of the plug-in carry.
        /// </summary>
        internal const string ID = "StandInRepository";

        private const string DisplayLabel = "Stand-in repository";

        /// <summary>
        /// Returns a new identifier of the plug-in.
        /// </summary>
        internal static ECPluginIdentifier GetIdentifier()
        {
            return new ECPluginIdentifier(ID, DisplayLabel, 1, 0);
        }

        /// <summary>
        /// Returns the permanent moniker of the instance of the id: it names the instance for as
        /// long as the instance exists, wherever it is moved.
        /// </summary>
        internal static string GetPermanentMoniker(string instanceId)
        {
            return ID + ":" + instanceId;
        }

        /// <summary>
        /// Tells whether a plug-in ID names this plug-in.
        /// </summary>
        internal static bool IsOwnID(string ecPluginID)
        {
            return ecPluginID == ID;
        }
    }
}
