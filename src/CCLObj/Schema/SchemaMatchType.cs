namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// How the version of a located schema must match the version asked for. Several names
    /// stand for the same rule and have the same value.
    /// </summary>
    public enum SchemaMatchType
    {
        /// <summary>
        /// Major and minor versions both equal to those asked for.
        /// </summary>
        Exact = 0,

        /// <summary>
        /// Same as <see cref="Exact"/>.
        /// </summary>
        ExactMatch = Exact,

        /// <summary>
        /// Same as <see cref="Exact"/>.
        /// </summary>
        Exact_MajorMinor = Exact,

        /// <summary>
        /// Same as <see cref="Exact"/>.
        /// </summary>
        MajorAndMinor = Exact,

        /// <summary>
        /// Same as <see cref="Exact"/>.
        /// </summary>
        MatchMajorMinorExactly = Exact,

        /// <summary>
        /// Same as <see cref="Exact"/>.
        /// </summary>
        FullVersion = Exact,

        /// <summary>
        /// The major version asked for, with a minor version at least the one asked for, so that
        /// data written for the version asked for can be read.
        /// </summary>
        LatestReadCompatible = 1,

        /// <summary>
        /// Same as <see cref="LatestReadCompatible"/>.
        /// </summary>
        VersionCompatible = LatestReadCompatible,

        /// <summary>
        /// Same as <see cref="LatestReadCompatible"/>.
        /// </summary>
        OutMajor = LatestReadCompatible,

        /// <summary>
        /// Same as <see cref="LatestReadCompatible"/>.
        /// </summary>
        Relaxed = LatestReadCompatible,

        /// <summary>
        /// Any version; the latest one available.
        /// </summary>
        Latest = 2,

        /// <summary>
        /// Same as <see cref="Latest"/>.
        /// </summary>
        First = Latest,
    }
}
