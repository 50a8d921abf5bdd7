/*
 * A plain data class with settable properties for one crash report, identifying the client, its
 * build and platform, when and how long it ran, and a message.
 */
using System.Reflection;

namespace CyviTra.Servers.Common { 
	[Obfuscation(Exclude = true)]
	public class CrashReportData
	{
		public string ClientID { get; set; }
		public DateTime Time { get; set; }
		public TimeSpan RunTimeDuration { get; set; }
		public int VersionBuild { get; set; }
		public ClientPlatform Platform { get; set; }
		public ClientBuildType BuildType { get; set; }
		public bool Pro { get; set; }
		public string Message { get; set; }
	}
}
