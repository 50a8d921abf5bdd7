/*
 * The licence views' alternate mode. SetOverrideFlag turns it on: the licence state then reads
 * Supersecret, DialogView and LicenseView take the place of the activation windows, and the update
 * panels hide. SetStateFlag marks the state asked for in LicenseView. The licence check stays in
 * force: ReadState never stands in for a licence, only a signed licence file does.
 */
namespace App.Views;

public static class DeviceMonitor
{
    private static volatile bool overrideFlag;

    private static volatile bool stateFlag;

    public static bool IsEnabled() => overrideFlag;

    public static void SetOverrideFlag() => overrideFlag = true;

    public static void SetStateFlag() => stateFlag = true;

    public static bool ReadState() => false;
}
