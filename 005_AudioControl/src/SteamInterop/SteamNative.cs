/*
 * Declares the flat Steamworks entry points in steam_api64 for ownership checks, add-on checks and
 * the store overlay. InitSafe must return true before SteamApps or SteamFriends hand out the
 * interface pointers that the member calls take as their first argument. RunCallbacks dispatches
 * queued results, and Shutdown ends the session.
 */
using System.Runtime.InteropServices;

namespace SteamInterop
{
	public static class SteamNative
	{
		[DllImport("steam_api64", EntryPoint = "SteamAPI_InitSafe")]
		public static extern bool InitSafe();

		[DllImport("steam_api64", EntryPoint = "SteamAPI_Shutdown")]
		public static extern void Shutdown();

		[DllImport("steam_api64", EntryPoint = "SteamAPI_ISteamApps_BIsSubscribedApp")]
		public static extern bool IsSubscribedApp(nint steamApps, uint appId);

		[DllImport("steam_api64", EntryPoint = "SteamAPI_ISteamApps_BIsDlcInstalled")]
		public static extern bool IsDlcInstalled(nint steamApps, uint appId);

		[DllImport("steam_api64", EntryPoint = "SteamAPI_SteamApps_v009")]
		public static extern nint SteamApps();

		[DllImport("steam_api64", EntryPoint = "SteamAPI_SteamFriends_v018")]
		public static extern nint SteamFriends();

		[DllImport("steam_api64", EntryPoint = "SteamAPI_ISteamFriends_ActivateGameOverlayToStore")]
		public static extern void ActivateGameOverlayToStore(nint steamFriends, uint appId, int flag);

		[DllImport("steam_api64", EntryPoint = "SteamAPI_RunCallbacks")]
		public static extern void RunCallbacks();
	}
}
