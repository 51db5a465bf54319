namespace StrokeServiceLib.BuildInfo {
    /// <summary>
    /// These are const fields, so other assemblies compile the values in and must be rebuilt to
    /// pick up changes. ShortBuild is Major.Minor.PatchCount, giving 3.9.388. Build appends
    /// Committish and the branch, giving 3.9.388-7d49ac429-master.
    /// </summary>
    public static class BuildVersion {
        /// <summary>
        /// example: 1.0
        /// </summary>
        public const                          string            Short = "3.9";
        /// <summary>
        /// example: 1.0.42-stable.123-76fa485-branch
        /// </summary>
        public const                          string            Build = "3.9.388-7d49ac429-master";
        /// <summary>
        /// example: 1.0.42
        /// </summary>
        public const                          string         ShortBuild = "3.9.388";
        /// <summary>
        /// Patch Count based on the Commits prior to this one
        /// </summary>
        public const                          int                           PatchCount = 388;
        /// <summary>
        /// This is a committish after which only unversioned changes are.
        /// </summary>
        public const                          string                       Committish = "7d49ac429";
        /// <summary>
        /// can return the following values - pre?, rc?, [stable]
        /// </summary>
        public const                          string                      ReleaseType = "rc";
        /// <summary>
        /// Alias of 'Release Type' - returns the following values - Pre-Release, Release Candidate, Stable Build
        /// </summary>
        public const                          string                        BuildType = "Patch Build";

        /// <summary>
        /// This property is true if there were only unversioned changes after the last tag.
        /// </summary>
        public const                          bool                      IsUnversioned = false;

        /// <summary>
        /// This property is true if there were changes after the last tag.
        /// </summary>
        public const                          bool                            IsPatched = true;

        /// <summary>
        /// This property is true iff we are compiling in private mode.
        /// </summary>
        public const                          bool                            IsPrivate = false;

        /// <summary>
        /// This property is true if this is a pre-release build.
        /// </summary>
        public const                          bool                          IsPreRelease = false;

        /// <summary>
        /// the [0] in 1.0.1
        /// </summary>
        public const                          int                                Major = 3;
        /// <summary>
        /// the [0] in 1.0.1
        /// </summary>
        public const                          int                                Minor = 9;
        /// <summary>
        /// the [1] in 1.0.1
        /// </summary>
        public const                          int                         Maintenaince = 0;
        /// <summary>
        /// the [2] in 1.0.1
        /// </summary>
        public const                          int                               Bugfix = 0;

        /// <summary>
        /// the [0] of Patches in 1.0.1.5
        /// </summary>
        public const                          int                         PatchesMajor = 0;
        /// <summary>
        /// the [0] of Patches in 1.0.1.5
        /// </summary>
        public const                          int                         PatchesMinor = 0;
        /// <summary>
        /// the [1] of Patches in 1.0.1.5
        /// </summary>
        public const                          int                  PatchesMaintenaince = 0;
        /// <summary>
        /// the [2] of Patches in 1.0.1.5
        /// </summary>
        public const                          int                        PatchesBugfix = 0;

        /// <summary>
        /// example: 1.0.42.24
        /// </summary>
        public const                          string                 ProductVersion = "3.9.0.0";

        /// <summary>
        /// example: 1.0.42.24 - should match AssemblyVersion and AssemblyFileVersion
        /// </summary>
        public const                          string             TechnicalVersion = "3.9.0.0";

        /// <summary>
        /// This property returns the Time and Date at which the Build was performed, in ISO 8601 format
        /// </summary>
        public const                          string                     Timestamp = "2019-03-13 16:10:07 +0000 ";
    }
}
