/*
 * Finds playback devices and the audio sessions an application plays on them, keeping results in
 * two timed caches. Device lookups use a cache keyed by normalized name, where a null key stands
 * for the default device. Session lookups are keyed by the pair of device.b() and the normalized
 * process name. Misses in either cache are filled by one of the two private enumeration methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CyviTra;
using static CoreAudio;

namespace AudioControl
{
    // Aggregates logic into convenient methods

    // Provides various abstractions for useful Windows Audio System functionality
    public static class SessionLocator
    {
        // Don't constantly enumerate unless absolutely needed
        private static readonly TimeSpan CACHE_DURATION = TimeSpan.FromSeconds(5);
        /// <summary>
        /// The enumerator is given once here, so every device lookup, the default included, is
        /// resolved by TryEnumeratePlaybackDevice.
        /// </summary>
        private static TimedKeyCache<string, AudioDevice> cachedAudioDeviceEnumerator = new(CACHE_DURATION, TryEnumeratePlaybackDevice);
        /// <summary>
        /// No enumerator is given here because the session filter needs the AudioDevice itself,
        /// which the string key does not carry, so GetSessions supplies one on each call.
        /// </summary>
        private static TimedKeyCache<KeyValuePair<string, string>, List<AudioSession>> cachedAudioSessionEnumerator = new(CACHE_DURATION);

        // Get the default playback endpoint device wrapper, collected from Windows and cached for a reasonable duration
        public static AudioDevice DefaultDevice()
        {
            // The null key selects the default device; if the lookup fails, null is returned.
            return cachedAudioDeviceEnumerator.TryGetValue(null, out AudioDevice? device) ? device : null;
        }

        // Try to retrieve basic playback endpoint device wrapper by name, like "Speakers", collected from Windows and cached for a reasonable duration
        public static bool TryGetDevice(string deviceName, out AudioDevice session)
        {
            // A null name stays null rather than being normalized, so it reaches the
            // default-device branch.
            return cachedAudioDeviceEnumerator.TryGetValue(deviceName != null ? NameNormalizer.A(deviceName) : null, out session);
        }

        // Try to generalize the enumeration of audio sessions so that it doesn't happen ad-hoc constantly
        public static List<AudioSession> GetSessions(string processName, AudioDevice device)
        {
            // Make sure the processName is normalized for comparison
            processName = NameNormalizer.A(processName);
            // Try to get the enumerated audio sessions for the given playback endpoint device
            cachedAudioSessionEnumerator.TryGetValue(new(device.b(), processName), out List<AudioSession>? sessions,
                (KeyValuePair<string, string> cacheKey, out List<AudioSession> found) => TryEnumeratePlaybackDeviceAudioSessions(device, cacheKey, out found));
            return sessions;
        }

        // Method to enumerate and filter audio sessions
        private static bool TryEnumeratePlaybackDeviceAudioSessions(AudioDevice device, KeyValuePair<string, string> cacheKey, out List<AudioSession> sessions)
        {
            // Enumerate audio sessions and store them in the cache
            sessions = device.A().A().A().Where(session =>
            {
                // Find the associated process for this audio session
                Process? p = App.Updater.ProcessLookup.FindProcessById((int)session.a());
                // Check if the process was found and its name is not null
                if (p == null) { return false; }
                // Sessions whose process cannot be found, or has no name, are dropped rather than
                // failing the whole query.
                string? name = p.ProcessName;
                // The match is a prefix test on normalized names, so one key can collect sessions
                // from several differently named processes.
                if (name == null) { return false; }
                // Check if the process name starts with the specified processName
                return NameNormalizer.A(name).StartsWith(cacheKey.Value);
            }).ToList();
            // Report whether any sessions were found
            return sessions.Count != 0;
        }

        // Try to find enumerable playback device by name, like "Speakers"
        private static bool TryEnumeratePlaybackDevice(string? name, out AudioDevice session)
        {
            // If no input is given, find the default 
            if (name == null)
            {
                // The default device is taken without enumerating, and this branch always reports
                // success.
                session = CoreAudio.A().bM;
                return true;
            }

            // Normalize the input string for comparison
            string normalizedName = NameNormalizer.A(name);

            // Find the first audio device with a name that starts with the specified name
            foreach (AudioDevice device in new DeviceEnumerator().A(EDataFlow.eRender, DEVICE_STATE.ACTIVE))
            {
                // Check if the device name starts with the specified name
                if (NameNormalizer.A(device.b()).StartsWith(normalizedName))
                {
                    // Devices are checked in enumeration order and the first prefix match wins, so
                    // "Speak" returns whichever matching device comes first.
                    session = device;
                    return true;
                }
            }
            // Device not found
            session = null!;
            // With no match, the out value is null and false is returned.
            return false;
        }
    }
}
