/*
 * Stand-in for the platform parts of DeviceId 6 (the packages DeviceId.Windows, DeviceId.Mac and
 * DeviceId.Linux, which NuGet does not serve here): OnWindows, OnMac and OnLinux add their parts
 * only on that system. Each part is read from the system: Windows through PowerShell's CIM
 * queries, macOS through ioreg and system_profiler, Linux from the DMI files and lsblk. A part
 * that cannot be read adds an empty value.
 */
using System.Diagnostics;
using DeviceId.CommandExecutors;
using DeviceId.Components;

namespace DeviceId
{
    public static class PlatformDeviceIdBuilderExtensions
    {
        public static DeviceIdBuilder OnWindows(this DeviceIdBuilder builder, Action<WindowsDeviceIdBuilder> windowsBuilder)
        {
            if (OperatingSystem.IsWindows())
            {
                windowsBuilder(new WindowsDeviceIdBuilder(builder));
            }
            return builder;
        }

        public static DeviceIdBuilder OnMac(this DeviceIdBuilder builder, Action<MacDeviceIdBuilder> macBuilder)
        {
            if (OperatingSystem.IsMacOS())
            {
                macBuilder(new MacDeviceIdBuilder(builder));
            }
            return builder;
        }

        public static DeviceIdBuilder OnLinux(this DeviceIdBuilder builder, Action<LinuxDeviceIdBuilder> linuxBuilder)
        {
            if (OperatingSystem.IsLinux())
            {
                linuxBuilder(new LinuxDeviceIdBuilder(builder));
            }
            return builder;
        }
    }

    public class WindowsDeviceIdBuilder
    {
        private readonly DeviceIdBuilder builder;

        public WindowsDeviceIdBuilder(DeviceIdBuilder builder)
        {
            this.builder = builder;
        }

        public WindowsDeviceIdBuilder AddProcessorId() => Add("ProcessorId", "(Get-CimInstance Win32_Processor).ProcessorId");

        public WindowsDeviceIdBuilder AddMotherboardSerialNumber() => Add("MotherboardSerialNumber", "(Get-CimInstance Win32_BaseBoard).SerialNumber");

        private WindowsDeviceIdBuilder Add(string name, string query)
        {
            builder.AddComponent(name, new DeviceIdComponent(() => Run("powershell", "-NoProfile -Command " + query)));
            return this;
        }

        private static string Run(string file, string arguments)
        {
            try
            {
                using Process process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true });
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    public class MacDeviceIdBuilder
    {
        private readonly DeviceIdBuilder builder;

        public MacDeviceIdBuilder(DeviceIdBuilder builder)
        {
            this.builder = builder;
        }

        public MacDeviceIdBuilder AddSystemDriveSerialNumber()
        {
            builder.AddComponent("SystemDriveSerialNumber", new CommandComponent("system_profiler SPNVMeDataType SPSerialATADataType | awk '/Serial Number/ {print $3; exit}'", CommandExecutor.Bash));
            return this;
        }

        public MacDeviceIdBuilder AddPlatformSerialNumber()
        {
            builder.AddComponent("PlatformSerialNumber", new CommandComponent("ioreg -l | awk -F'\"' '/IOPlatformSerialNumber/ {print $4; exit}'", CommandExecutor.Bash));
            return this;
        }
    }

    public class LinuxDeviceIdBuilder
    {
        private readonly DeviceIdBuilder builder;

        public LinuxDeviceIdBuilder(DeviceIdBuilder builder)
        {
            this.builder = builder;
        }

        public LinuxDeviceIdBuilder AddMotherboardSerialNumber()
        {
            builder.AddComponent("MotherboardSerialNumber", new FileContentsDeviceIdComponent("/sys/class/dmi/id/board_serial", false));
            return this;
        }

        public LinuxDeviceIdBuilder AddSystemDriveSerialNumber()
        {
            builder.AddComponent("SystemDriveSerialNumber", new CommandComponent("lsblk -ndo SERIAL \"/dev/$(lsblk -no PKNAME \"$(findmnt -no SOURCE /)\" | head -n1)\" 2>/dev/null", CommandExecutor.Bash));
            return this;
        }
    }
}
