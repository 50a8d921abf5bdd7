/*
 * The other half of LicenseManager: the other IDs this machine goes by. Each is built from one of
 * the hardware parts the device ID combines, so a licence file issued while another part differed
 * (a changed drive, a new board) still names this machine.
 */
using System.Collections.Generic;
using DeviceId;

namespace App.Views;

public static partial class LicenseManager
{
    public static List<string> BuildHardwareIds()
    {
        return new List<string>
        {
            new DeviceIdBuilder()
                .OnWindows(windows => windows.AddProcessorId())
                .OnMac(mac => mac.AddPlatformSerialNumber())
                .OnLinux(linux => linux.AddMotherboardSerialNumber())
                .ToString(),
            new DeviceIdBuilder()
                .OnWindows(windows => windows.AddMotherboardSerialNumber())
                .OnMac(mac => mac.AddSystemDriveSerialNumber())
                .OnLinux(linux => linux.AddSystemDriveSerialNumber())
                .ToString(),
        };
    }
}
