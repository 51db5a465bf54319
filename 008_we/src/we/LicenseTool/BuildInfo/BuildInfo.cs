namespace we.LicenseTool.BuildInfo
{
	/// <summary>
	/// Being const, these values are copied into each assembly that reads them when it compiles, so
	/// those assemblies must be rebuilt to see a change.
	/// </summary>
	public static class BuildVersion
	{
		public const string Short = "3.9";
		public const string Build = "3.9.388-7d49ac429-master";
		public const string ShortBuild = "3.9.388";
		public const int PatchCount = 388;
		public const string Committish = "7d49ac429";
		public const string ReleaseType = "rc";
		public const string BuildType = "Patch Build";
		public const bool IsUnversioned = false;
		public const bool IsPatched = true;
		public const bool IsPrivate = false;
		public const bool IsPreRelease = false;
	
				public const int Major = 3;
				public const int Minor = 9;
				public const int Maintenaince = 0;
				public const int Bugfix = 0;
			
		public const int PatchesMajor = 0;
		public const int PatchesMinor = 0;
		public const int PatchesMaintenaince = 0;
		public const int PatchesBugfix = 0;
		public const string ProductVersion = "3.9.0.0";
		public const string TechnicalVersion = "3.9.0.0";
		public const string Timestamp = "2019-03-13 16:10:07 +0000 ";
	}

	public static class PluginApi
	{
		public const int Version = 0;
		public const string TechnicalVersion = "0.3.9.0";
	}
	
	public static class Product
	{
		public const string Name = "LicenseTool";
	}
}
