/*
 * Collects what a support request needs: system, runtime, data folders, the MIDI devices with
 * their selection, the OSC ports and the number of translations. It opens a debug log for its
 * category and writes the findings there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using A;
using App.Model;
using App.Views;
using CyviTra;

namespace Views
{
    public static class DiagnosticsRunner
    {
        public static void Run()
        {
            new DebugLogWindow(null, new List<DebugCategory> { DebugCategory.INFO }).Reload();
            string name = nameof(DiagnosticsRunner);
            Logger.Log(DebugCategory.INFO, name,
                ("os", RuntimeInformation.OSDescription),
                ("runtime", MainApp.RuntimeDescription),
                ("architecture", RuntimeInformation.ProcessArchitecture),
                ("build", AppInfo.BuildInfo));
            Logger.Log(DebugCategory.INFO, name,
                ("data", MainWindow.AppDataDirectory.FullName),
                ("settings", SettingsManager.SettingsFile.FullName),
                ("settingsExists", SettingsManager.SettingsFile.Exists));
            List<string> selectedInputs = SettingsManager.CurrentSettings.InputDevices;
            foreach (InputDeviceRef device in MidiDeviceManager.GetInputDevices())
            {
                Logger.Log(DebugCategory.INFO, name, ("input", device.GetName()), ("selected", selectedInputs.Contains(device.GetName())));
            }
            foreach (OutputDeviceRef device in MidiDeviceManager.GetOutputDevices())
            {
                Logger.Log(DebugCategory.INFO, name, ("output", device.GetName()), ("selected", MidiDeviceManager.GetSelectedOutputDevices().Any(d => d.GetName() == device.GetName())));
            }
            Logger.Log(DebugCategory.INFO, name,
                ("oscIn", string.Join(",", OscBridge.InputPorts.Select(p => p.Port()))),
                ("oscOut", string.Join(",", OscBridge.OutputPorts.Select(p => p.Port))),
                ("translations", Translation.All.Count));
        }
    }
}
