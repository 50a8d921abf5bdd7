/*
 * Data exchanged in an update check: a request carrying the client's current version and identity,
 * a response saying whether a newer version exists, and the version record itself with its release
 * notes and server query settings. VersionData maps its text build type onto ClientBuildType,
 * compares versions by number and build type, and formats them as text.
 */
using System.Reflection;
using StringResources;

namespace CyviTra.Servers.Common { 
	[Obfuscation(Exclude = true)]
	public class UpdateAvailableRequestData
	{
		public string ClientID { get; set; }
		public VersionData CurrentVersion { get; set; }
		public ClientBuildType RequestedBuildType { get; set; }
		public ClientPlatform Platform { get; set; }
		public ClientDistributor Distributor { get; set; }
		public bool ProClient { get; set; }
		public string License { get; set; }
	}

	[Obfuscation(Exclude = true)]
	public class UpdateAvailableResponseData
	{
		public bool HasUpdateAvailable { get; set; }
		public string Message { get; set; }
		public VersionData NewVersion { get; set; }
	}

	[Obfuscation(Exclude = true)]
	public class VersionData
	{
		public int Major { get; set; }
		public int Minor { get; set; }
		public int Build { get; set; }
		public string Revision { get; set; }
		public string BuildType { get; set; }
		public string Message { get; set; } = StringTable.GetString0();
		public string UpdateServerURL { get; set; }
		public string UpdaterVersionQuery { get; set; }
		public string UpdaterUpdateAvailableQuery { get; set; }
		public string UpdaterUpdateQuery { get; set; }
		public string MarketingDataQuery { get; set; }
		public bool Required { get; set; }
		public string[] BetaFreeFixed { get; set; }
		public string[] BetaFreeNew { get; set; }
		public string[] BetaProFixed { get; set; }
		public string[] BetaProNew { get; set; }
		public string[] BetaNotice { get; set; }
		public string[] FreeFixed { get; set; }
		public string[] FreeNew { get; set; }
		public string[] ProFixed { get; set; }
		public string[] ProNew { get; set; }
		public string[] Notice { get; set; }
		public string[] ProSalesPitch { get; set; }
		/// <summary>
		/// BuildType must be set. It is lowercased with the current culture and compared with table
		/// strings; two different strings map to Uncompiled, and anything unmatched gives Unknown.
		/// </summary>
		public ClientBuildType GetBuildType()
		{
			string buildType = BuildType.ToLower();
			if (buildType == StringTable.GetString31() || buildType == StringTable.GetString30()) return ClientBuildType.Uncompiled;
			if (buildType == StringTable.GetString32()) return ClientBuildType.Production;
			if (buildType == StringTable.GetString33()) return ClientBuildType.Dev;
			if (buildType == StringTable.GetString34()) return ClientBuildType.Alpha;
			if (buildType == StringTable.GetString35()) return ClientBuildType.Beta;
			return ClientBuildType.Unknown;
		}

		public static bool operator ==(VersionData? a, VersionData? b)
		{
			if (object.ReferenceEquals(a, b))
			{
				return true;
			}
			return a?.Equals(b) == true;
		}
		public static bool operator !=(VersionData? a, VersionData? b) => !(a == b);
		/// <summary>
		/// Only Major, Minor, Build and BuildType take part, so versions that differ only in
		/// Revision or the note lists compare equal. BuildType is compared exactly, so a case
		/// difference makes versions unequal even when GetBuildType maps both to the same value.
		/// </summary>
		public override bool Equals(object? obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			VersionData rhs = (VersionData)this;
			VersionData? other = obj as VersionData;
			if (other == null)
			{
				return false;
			}
			return (rhs.Major == other.Major && rhs.Minor == other.Minor && rhs.Build == other.Build && rhs.BuildType == other.BuildType);
		}

		/// <summary>
		/// Uses the same four fields as Equals, so equal versions get equal hash codes.
		/// </summary>
		public override int GetHashCode()
		{
			return (Major, Minor, Build, BuildType).GetHashCode();
		}

		/// <summary>
		/// Places Major, Minor, Build, BuildType and Revision in that order between table strings;
		/// the separator between Build and BuildType is the same GetString24() that JoinFrom uses.
		/// </summary>
		public override string ToString()
		{
			return $"{Major}{StringTable.GetString37()}{Minor}{StringTable.GetString38()}{Build}{StringTable.GetString24()}{BuildType}{StringTable.GetString39()}{Revision}{StringTable.GetString40()}";
		}
	}
}
