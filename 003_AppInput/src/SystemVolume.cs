/*
 * Reads and sets the volume and mute state of the default audio output device through CoreAudio's
 * property API. Each public call first reads the default output device ID from the system object.
 * It then probes elements 0, 1 and 2 of the output scope for the volume or mute property and uses
 * the first one present. GetProperty and SetProperty move one unmanaged value through a temporary
 * native buffer and throw on any nonzero status.
 */
using System.Runtime.InteropServices;

namespace App.Input;

public static class SystemVolume {
    /// <summary>
    /// ID of the CoreAudio system object, which holds the default-device properties.
    /// </summary>
    private const uint KAudioObjectSystemObject = 1;
    private const uint KAudioHardwareDefaultOutputDevice = 0x644F7574; // 'dOut'
    private const uint KAudioObjectVolume = 0x766F6C6D; // 'volm'
    private const uint KAudioObjectMute = 0x6D757465; // 'mute'
    private const uint KAudioObjectPropertyScopeGlobal = 0x676C6F62; // 'glob'
    private const uint KAudioObjectPropertyScopeOutput = 0x6F757470;     // 'outp'
    private const uint KAudioPropertyElementMain = 0;
    private const uint KAudioChannelLeft = 1;
    private const uint KAudioChannelRight = 2;

    [DllImport("/System/Library/Frameworks/CoreAudio.framework/CoreAudio", EntryPoint = "AudioObjectGetPropertyData")]
    private static extern int AudioObjectGetPropertyData(
       uint objectId,                                // 대상 오브젝트 (기기)
       ref PropertyAddress address,                 // 속성 식별 (볼륨 등)
       uint qualifierDataSize,                       // qualifier 사용 여부
       IntPtr qualifierData,                         // qualifier 포인터 (없으면 IntPtr.Zero)
       ref uint outDataSize,                         // 읽어올 데이터 크기 (입력/출력)
       IntPtr outData);                              // 결과 데이터

    [DllImport("/System/Library/Frameworks/CoreAudio.framework/CoreAudio", EntryPoint = "AudioObjectSetPropertyData")]
    private static extern int AudioObjectSetPropertyData(
    uint objectId,
    ref PropertyAddress address,
    uint qualifierDataSize,
    IntPtr qualifierData,
    uint propertyDataSize,
    IntPtr propertyData);

    [DllImport("/System/Library/Frameworks/CoreAudio.framework/CoreAudio", EntryPoint = "AudioObjectHasProperty")]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool AudioObjectHasProperty(
    uint objectId,
    ref PropertyAddress address);

    private static T GetProperty<T>(uint deviceId, uint selector, uint scope, uint element = 0)
    where T : unmanaged {
        var address = new PropertyAddress {
            Selector = selector,
            Scope = scope,
            Element = element
        };

        // The buffer is sized to T, which is 4 bytes for the uint and float values used here; that
        // size is passed as the expected data size.
        uint size = (uint)Marshal.SizeOf<T>();
        IntPtr ptr = Marshal.AllocHGlobal((int)size);

        try {
            int result = AudioObjectGetPropertyData(deviceId, ref address, 0, IntPtr.Zero, ref size, ptr);
            // The message shows the status, selector and scope both as numbers and as
            // four-character codes.
            if (result != 0)
                throw new Exception($"Failed to get property. Error: {result} {FormatFourCC(result)}, selector: {FormatFourCC((int)selector)}, scope: {FormatFourCC((int)scope)}");
            return Marshal.PtrToStructure<T>(ptr);
        } finally {
            Marshal.FreeHGlobal(ptr);
        }
    }

    private static void SetProperty<T>(uint deviceId, uint selector, uint scope, T value, uint element = 0)
    where T : unmanaged {
        var address = new PropertyAddress {
            Selector = selector,
            Scope = scope,
            Element = element
        };

        uint size = (uint)Marshal.SizeOf<T>();
        IntPtr ptr = Marshal.AllocHGlobal((int)size);
        try {
            // False because the fresh buffer holds no earlier structure to free.
            Marshal.StructureToPtr(value, ptr, false);
            int result = AudioObjectSetPropertyData(deviceId, ref address, 0, IntPtr.Zero, size, ptr);
            if (result != 0)
                throw new Exception($"Failed to set property. Error: {result} {FormatFourCC(result)}, selector: {FormatFourCC((int)selector)}, scope: {FormatFourCC((int)scope)}");
        } finally {
            Marshal.FreeHGlobal(ptr);
        }
    }

    private static bool HasProperty(uint deviceId, uint selector, uint scope, uint element = 0) {
        var address = new PropertyAddress {
            Selector = selector,
            Scope = scope,
            Element = element
        };

        // This only reports that the property exists at this address, not that it can be written.
        return AudioObjectHasProperty(deviceId, ref address);
    }

    static bool TryFindSettableElementWithProperty(uint deviceId, out uint bestElement) {
        // Element 0 is tried first, so a device with a main volume uses it, and the channels are
        // considered only without one.
        uint[] candidateElements = [0, 1, 2]; // master, L, R

        foreach (var el in candidateElements) {
            if (HasProperty(deviceId, KAudioObjectVolume, KAudioObjectPropertyScopeOutput, el)) {
                bestElement = el;
                return true;
            }
        }

        bestElement = 0;
        return false;
    }

    /// <summary>
    /// Same probe as above, but for the mute property.
    /// </summary>
    private static bool TryFindSettableDefaultElement(uint deviceId, out uint bestElement) {
        uint[] candidateElements = [0, 1, 2]; // master, L, R

        foreach (var el in candidateElements) {
            if (HasProperty(deviceId, KAudioObjectMute, KAudioObjectPropertyScopeOutput, el)) {
                bestElement = el;
                return true;
            }
        }

        bestElement = 0;
        return false;
    }

    private static uint GetFirstAudioOutputDevice() {
        return GetProperty<uint>(
            KAudioObjectSystemObject,
            KAudioHardwareDefaultOutputDevice,
            KAudioObjectPropertyScopeGlobal,
            KAudioPropertyElementMain
        );
    }

    private static string FormatFourCC(int errCode) {
        // Example: 'volm' is 0x766F6C6D. On a little-endian machine GetBytes yields 6D 6C 6F 76,
        // and reversal gives 76 6F 6C 6D, which reads 'volm'. Bytes outside 32–126 become '?', so
        // status -50 (0xFFFFFFCE) prints as '????'.
        byte[] bytes = BitConverter.GetBytes(errCode);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes); // FourCC를 ASCII로 표기하기 위해 순서 반전
        return new string(Array.ConvertAll(bytes, b => (b >= 32 && b < 127) ? (char)b : '?'));
    }

    public static void SetVolume(int newVolume) {
        uint deviceId = GetFirstAudioOutputDevice();
        if (!TryFindSettableElementWithProperty(deviceId, out uint bestElement))
            throw new Exception("Cannot set volume on any channel.");

        // Input is clamped to 0–100 and scaled to 0.0–1.0: 150 becomes 1.0, 35 becomes 0.35 and -5
        // becomes 0.0.
        float normalized = Math.Clamp(newVolume, 0, 100) / 100.0f;
        SetProperty(deviceId, KAudioObjectVolume, KAudioObjectPropertyScopeOutput, normalized, bestElement);

        // Without a main element, element 1 was set above and element 2 is set here too. Element 2
        // alone is set only when neither 0 nor 1 has the property.
        if (bestElement == 1 && HasProperty(deviceId, KAudioObjectVolume, KAudioObjectPropertyScopeOutput, 2)) {
            SetProperty(deviceId, KAudioObjectVolume, KAudioObjectPropertyScopeOutput, normalized, 2);
        }
    }

    public static int GetVolume() {
        uint deviceId = GetFirstAudioOutputDevice();
        if (!TryFindSettableElementWithProperty(deviceId, out uint bestElement))
            throw new Exception("Cannot set volume on any channel.");

        // Reads the element the setter would use, so on a device without a main element only the
        // first channel found is reported.
        float vol = GetProperty<float>(deviceId, KAudioObjectVolume, KAudioObjectPropertyScopeOutput, bestElement);
        // Scaled back to 0–100 with rounding: 0.356 gives 35.6 and then 36.
        return (int)Math.Round(vol * 100f);
    }

    public static void SetMute(bool isMute) {
        uint deviceId = GetFirstAudioOutputDevice();
        if (!TryFindSettableDefaultElement(deviceId, out uint bestElement))
            throw new Exception("No settable Mute channel.");

        // Mute is written as a 32-bit integer: 1 for muted, 0 for not.
        SetProperty(deviceId, KAudioObjectMute, KAudioObjectPropertyScopeOutput, isMute ? 1u : 0u, bestElement);
    }

    public static bool IsMuted() {
        uint deviceId = GetFirstAudioOutputDevice();

        if (!TryFindSettableDefaultElement(deviceId, out uint bestElement))
            throw new Exception("No settable Mute channel.");

        // Any nonzero value counts as muted.
        return GetProperty<uint>(deviceId, KAudioObjectMute, KAudioObjectPropertyScopeOutput, bestElement) != 0;
    }

    public static bool HasVolumeControl() {
        uint deviceId = GetFirstAudioOutputDevice();
        // Unlike SetVolume and GetVolume, this does not throw when no element has the property,
        // though reading the device ID still can.
        return TryFindSettableElementWithProperty(deviceId, out _);
    }

    public static bool HasMuteControl() {
        uint deviceId = GetFirstAudioOutputDevice();
        return TryFindSettableDefaultElement(deviceId, out _);
    }

    /// <summary>
    /// Mirrors CoreAudio's AudioObjectPropertyAddress: three 32-bit fields in this order, 12 bytes
    /// with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct PropertyAddress {
        public uint Selector;
        public uint Scope;
        public uint Element;
    }
}
