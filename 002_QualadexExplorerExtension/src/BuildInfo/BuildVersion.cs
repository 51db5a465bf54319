// Generated on: 2020-05-12 11:34:51 +0000 

using System;
using System.Linq;

namespace Qualadex.ExplorerExtension.BuildInfo
{
    /// <summary>
    /// Helpers for the version number of the product
    ///
    /// This project uses Semantic Version for handling versions.
    /// See http://semver.org/ for details.
    /// </summary>
    public static class BuildVersion
    {
        /// <summary>
        /// The 'short' version. This would be 'W.X' but excludes
        /// the Y segment entirely if Y is 0.
        /// </summary>
        public const string Short = "3.11";

        /// <summary>
        /// The full build version. This could be something
        /// like 1.0.0-asd12334-development, so should not be used
        /// for file versions / assembly versions / etc.
        /// </summary>
        public const string Build = "3.11.160-a2b346ea0-master";

        /// <summary>
        /// The 'short build' version. 
        /// </summary>
        public const string ShortBuild = "3.11.160";

        /// <summary>
        /// This is the number of patches that have been applied to
        /// the product by the patching system.
        /// </summary>
        public const int PatchCount = 160;

        /// <summary>
        /// The git 'committish' that this code was built from.
        /// </summary>
        public const string Committish = "a2b346ea0";

        /// <summary>
        /// The type of release. One of rc/ea/beta/etc.
        /// </summary>
        public const string ReleaseType = "rc";

        /// <summary>
        /// The build type? Is this a local unversioned build, a CI/CD build
        /// or a patch build?
        /// </summary>
        public const string BuildType = "Patch Build";

        /// <summary>
        /// True if this version is based on the nearest tag and flagged as unversioned.
        /// </summary>
        public const bool IsUnversioned = false;

        /// <summary>
        /// True if the executing build was patched.
        /// </summary>
        public const bool IsPatched = true;

        /// <summary>
        /// True if the version is a private build.
        /// </summary>
        public const bool IsPrivate = false;

        /// <summary>
        /// True if this is a pre-release build.
        /// </summary>
        public const bool IsPreRelease = false;

        /// <summary>
        /// The semantic version component of the build version.
        /// </summary>
        public const int Major = 3;

        /// <summary>
        /// The semantic version component of the build version.
        /// </summary>
        public const int Minor = 11;

        /// <summary>
        /// The semantic version component of the build version.
        /// </summary>
        public const int Maintenaince = 0;

        /// <summary>
        /// The semantic version component of the build version.
        /// </summary>
        public const int Bugfix = 0;

        /// <summary>
        /// The semantic version component of the build version.
        /// </summary>
        public const int PatchesMajor = 0;

        /// <summary>
        /// The semantic version component of the build version.
        /// </summary>
        public const int PatchesMinor = 0;

        /// <summary>
        /// The semantic version component of the build version.
        /// </summary>
        public const int PatchesMaintenaince = 0;

        /// <summary>
        /// The semantic version component of the build version.
        /// </summary>
        public const int PatchesBugfix = 0;

        /// <summary>
        /// The product version. 
        /// </summary>
        public const string ProductVersion = "3.11.0.0";

        /// <summary>
        /// The technical version. This is the version used where strictly all 4 parts of the version
        /// are required, such as assembly or file versions.
        /// </summary>
        public const string TechnicalVersion = "3.11.0.0";

        /// <summary>
        /// The timestamp this build was produced at.
        /// </summary>
        public const string Timestamp = "2020-05-12 11:34:51 +0000 ";
    }
}
