//******************************************************************************
// WARNING - AUTOMATICALLY GENERATED, DO NOT EDIT (HOPEFULLY EVER) - WARNING
//******************************************************************************
namespace GarriNia.BuildInfo
{
    public static class BuildVersion
    {
        public const string Short               = "3.9";
        public const string Build               = "3.9.388-7d49ac429-master";
        public const string ShortBuild          = "3.9.388";
        public const int    PatchCount          = 388;
        public const string Committish          = "7d49ac429";  // The EXACT committish of the source used
        public const string ReleaseType         = "rc";
        public const string BuildType           = "Patch Build";
        public const bool   IsUnversioned       = false;
        public const bool   IsPatched           = true;
        public const bool   IsPrivate           = false;
        public const bool   IsPreRelease        = false;        // Maybe not defined, then treated as false
        public const int    Major               = 3;
        public const int    Minor               = 9;
        public const int    Maintenaince        = 0;
        public const int    Bugfix              = 0;
        public const int    PatchesMajor        = 0;
        public const int    PatchesMinor        = 0;
        public const int    PatchesMaintenaince = 0;
        public const int    PatchesBugfix       = 0;
        //--------------------------------------------------------------------------------------------------------------
        public const string ProductVersion      = "3.9.0.0";    // MajorMinorMaintenanceBugfix
        public const string TechnicalVersion    = "3.9.0.0";    // PatchesMajorPatchesMinorPatchesMaintenanceBugfix
        public const string Timestamp           = "2019-03-13 16:10:07 +0000 ";
    }

    public static class PluginApi
    {
        public const int    Version             = 0;
        public const string TechnicalVersion    = "0.3.9.0";
    }

    public static class Product
    {
        public const string Name = "GarriNia";
    }

}
