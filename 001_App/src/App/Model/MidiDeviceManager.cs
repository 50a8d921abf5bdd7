/*
 * Static hub that opens the user's selected MIDI devices and forwards every incoming event to
 * outputs. Initialize runs a first refresh and then subscribes RefreshDevices to hardware-change
 * notifications. RefreshDevices closes the old DeviceSession, adds newly seen inputs to the
 * settings, and builds a new session that opens the selected inputs and outputs. Each input event
 * goes through a per-second rate limit, becomes a MidiMessage and passes through four listener
 * events in a fixed order. It is then sent with SendToOutputs unless a listener marked it handled.
 * The inputDevicesListening flag stops all sending while a refresh is under way.
 */
using A;
using App.Views;
using CyviTra;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Multimedia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using wa;

namespace App.Model
{
    internal class MidiDeviceManager
    {
        /// <summary>
        /// DevicesRefreshed is raised with a null sender; the message events pass the MidiMessage
        /// as sender and null args.
        /// </summary>
        public static EventHandler? DevicesRefreshed;
        /// <summary>
        /// These four fire in this order for every message and all of them always run. Whether to
        /// send is decided only after the last one, so any of them can set IsHandled or change
        /// Targets.
        /// </summary>
        public static EventHandler? MessageReceived;
        public static EventHandler? MessageInspected;
        public static EventHandler? MessageFiltered;
        public static EventHandler? MessageObserved;
        public static EventHandler? MessageDispatched;

        // Useful variables
        public static DeviceSession? Session = null;
        /// <summary>
        /// Volatile so writes made by RefreshDevices and Shutdown are seen by the threads that run
        /// input callbacks; while false, SendToOutputs drops everything.
        /// </summary>
        static volatile bool inputDevicesListening = true;

        /// <summary>
        /// Handlers are added on every call, so calling this twice would refresh twice per hardware
        /// change.
        /// </summary>
        public static void Initialize()
        {
            RefreshDevices();
            // On Windows a handler on global::A.Z.bf triggers refresh; on macOS DryWetMidi's
            // DevicesWatcher add/remove events do. Other systems get only this first refresh.
            if (OperatingSystem.IsWindows())
            {
                global::A.Z.bf += (sender, args) => RefreshDevices();
            } else if (OperatingSystem.IsMacOS())
            {
                DevicesWatcher.Instance.DeviceAdded += (sender, args) => RefreshDevices();
                DevicesWatcher.Instance.DeviceRemoved += (sender, args) => RefreshDevices();
            }
        }

        public static void RefreshDevices()
        {
            // Sending stops before teardown so events that arrive while devices close are not
            // forwarded. UpdateKnownInputDevices must run before the new session, because
            // OpenInput opens only names in InputDevices and auto-detected devices are added
            // there.
            inputDevicesListening = false;
            Shutdown();
            UpdateKnownInputDevices();
            Session = new DeviceSession();
            DevicesRefreshed?.Invoke(null, null!);
            // Forwarding resumes only after listeners have been told of the new session.
            inputDevicesListening = true;
        }

        /// <summary>
        /// Leaves the flag false, so after a plain Shutdown nothing is sent until the next
        /// RefreshDevices. Session keeps pointing to the closed session.
        /// </summary>
        public static void Shutdown()
        {
            inputDevicesListening = false;
            if (Session != null)
            {
                Session.Close();
            }
        }

        public static void SendToOutputs(MidiMessage message)
        {
            if (!inputDevicesListening)
            {
                return;
            }

            if (message == null)
            {
                Logger.Log(DebugCategory.MidiOutput, ResourceKeys.SD());
                return;
            }

            // A message with null Targets goes to all open and pending outputs of the current
            // session.
            foreach (OutputDeviceRef device in message.Targets ?? GetAllTargets())
            {
                if (device == null)
                {
                    continue;
                }

                // With no session, `?? true` makes every device count as failed, so nothing is
                // sent.
                if (Session?.FailedOutputs.Contains(device.GetName()) ?? true)
                {
                    continue;
                }

                // Unless SameDeviceThroughput is on, an output whose name equals the source
                // input's name is skipped, which keeps a device from receiving its own events
                // back.
                if (!SettingsManager.CurrentSettings.SameDeviceThroughput && device.GetName() == message.Device?.GetName())
                {
                    continue;
                }

                try
                {
                    // A failed send adds the device name to FailedOutputs, so later messages skip
                    // it until the next Scan clears the list.
                    device.GetDevice().SendEvent(message.Event);
                    Logger.Log(DebugCategory.MidiOutput, ResourceKeys.Sd(), (ResourceKeys.HD(), message), (ResourceKeys.SE(), message.Channel), (ResourceKeys.gQ(), device.GetName()));
                }
                catch (Exception ex)
                {
                    Session?.FailedOutputs.Add(device.GetName());
                    Console.WriteLine(ex);
                }
            }
        }

        private static void UpdateKnownInputDevices()
        {
            // Works on copies and assigns whole new lists back, rather than changing the settings
            // lists in place.
            List<string> knownDevices = new List<string>(SettingsManager.CurrentSettings.KnownInputDevices);
            List<string> selectedDevices = new List<string>(SettingsManager.CurrentSettings.InputDevices);
            foreach (InputDeviceRef device in GetInputDevices())
            {
                if (knownDevices.Contains(device.GetName()))
                {
                    continue;
                }

                knownDevices.Add(device.GetName());
                Logger.Log(DebugCategory.MidiInput, ResourceKeys.Se(), (ResourceKeys.gQ(), device.GetName()));
                // Only devices never seen before reach this point, so a known device the user
                // deselected is never selected again automatically. Auto-select also needs the
                // setting on and settings loaded.
                if (SettingsManager.CurrentSettings.AutoDetectInputDevices && SettingsManager.IsLoaded() && !selectedDevices.Contains(device.GetName()))
                {
                    selectedDevices.Add(device.GetName());
                    Logger.Log(DebugCategory.MidiInput, ResourceKeys.SF(), (ResourceKeys.gQ(), device.GetName()));
                }
            }
            SettingsManager.CurrentSettings.KnownInputDevices = knownDevices;
            SettingsManager.CurrentSettings.InputDevices = selectedDevices;
        }

        /// <summary>
        /// Devices that InputDeviceRef.TryCreate rejects are logged and left out instead of ending
        /// the scan.
        /// </summary>
        public static List<InputDeviceRef> GetInputDevices()
        {
            List<InputDeviceRef> devices = new List<InputDeviceRef>();
            foreach (InputDevice device in InputDevice.GetAll())
            {
                InputDeviceRef _device;
                Exception? exception;
                if (InputDeviceRef.TryCreate(device, out _device, out exception))
                {
                    devices.Add(_device);
                }
                else
                {
                    Logger.Log(DebugCategory.MidiInput, ResourceKeys.Sf(), exception);
                }
            }

            return devices;
        }

        // Gets the list of selected input devices
        public static List<InputDeviceRef> GetSelectedInputDevices()
        {
            // Matching is by name, so every connected device that shares a selected name is
            // returned.
            List<InputDeviceRef> devices = new List<InputDeviceRef>();
            List<string> selectedDevices = new List<string>(SettingsManager.CurrentSettings.InputDevices);
            foreach (InputDeviceRef device in GetInputDevices())
            {
                if (selectedDevices.Contains(device.GetName()))
                {
                    devices.Add(device);
                }
            }
            return devices;
        }

        /// <summary>
        /// Same as GetInputDevices but for outputs; rejected devices are logged and skipped.
        /// </summary>
        public static List<OutputDeviceRef> GetOutputDevices()
        {
            List<OutputDeviceRef> devices = new List<OutputDeviceRef>();
            foreach (OutputDevice device in OutputDevice.GetAll())
            {
                OutputDeviceRef _device;
                Exception? exception;
                if (OutputDeviceRef.TryCreate(device, out _device, out exception))
                {
                    devices.Add(_device);
                }
                else
                {
                    Logger.Log(DebugCategory.MidiOutput, ResourceKeys.SG(), exception);
                }
            }

            return devices;
        }

        // Gets the list of selected output devices
        public static List<OutputDeviceRef> GetSelectedOutputDevices()
        {
            // Matches by name against the OutputDevices setting, as GetSelectedInputDevices does
            // for inputs.
            List<OutputDeviceRef> devices = new List<OutputDeviceRef>();
            List<string> selectedDevices = new List<string>(SettingsManager.CurrentSettings.OutputDevices);
            foreach (OutputDeviceRef device in GetOutputDevices())
            {
                if (selectedDevices.Contains(device.GetName()))
                {
                    devices.Add(device);
                }
            }
            return devices;
        }

        /// <summary>
        /// Returns a new list, open outputs first and then pending ones, so callers can change it
        /// without touching the session; with no session it is empty.
        /// </summary>
        public static List<OutputDeviceRef> GetAllTargets()
        {
            if (Session == null)
            {
                return new List<OutputDeviceRef>();
            }

            List<OutputDeviceRef> devices = new List<OutputDeviceRef>(Session.OpenOutputs.ToList());
            devices.AddRange(Session.PendingOutputs.ToList());
            return devices;
        }

        /// <summary>
        /// First looks among the session's targets. Otherwise it takes the first system output with
        /// that name and registers it as pending (isActive false), so it can be a target without
        /// being one of the session's active outputs. It returns null when that device is not in
        /// the OutputDevices setting, registration fails, or there is no session.
        /// </summary>
        public static OutputDeviceRef? FindDevice(string name)
        {
            foreach (OutputDeviceRef device in GetAllTargets())
            {
                if (device.GetName() == name)
                {
                    return device;
                }
            }

            foreach (OutputDeviceRef device in GetOutputDevices())
            {
                if (device.GetName() != name)
                {
                    continue;
                }

                if (Session?.OpenOutput(device.GetDevice(), false) ?? false)
                {
                    return device;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// One set of opened devices. The constructor scans right away, and Close disposes the
        /// devices; RefreshDevices makes a new instance rather than reusing one.
        /// </summary>
        public class DeviceSession
        {
            /// <summary>
            /// Rate-limit state: the wall-clock second (counted from year 1) of the last counted
            /// event and how many events were counted in it.
            /// </summary>
            long lastSecond = 0;
            int eventCounter = 0;
            public bool IsRunning = true;
            public List<InputDeviceRef> OpenInputs = new List<InputDeviceRef>();
            public List<OutputDeviceRef> OpenOutputs = new List<OutputDeviceRef>();
            /// <summary>
            /// Outputs registered through FindDevice without being made active; an OpenOutput call
            /// with isActive true moves them to OpenOutputs.
            /// </summary>
            public List<OutputDeviceRef> PendingOutputs = new List<OutputDeviceRef>();
            /// <summary>
            /// Names whose registration or sending threw during this session; Scan clears both
            /// lists.
            /// </summary>
            public List<string> FailedInputs = new List<string>();
            public List<string> FailedOutputs = new List<string>();
            public DeviceSession()
            {
                Scan();
            }

            // Refreshes the list of devices
            public void Scan()
            {
                Logger.Log(DebugCategory.General, "Refreshing devices...");
                // Clear out device lists
                FailedInputs = new List<string>();
                // Only the failure lists are reset. The open lists are kept, and OpenInput and
                // OpenOutput skip devices already in them.
                FailedOutputs = new List<string>();

                foreach (InputDevice inputDevice in InputDevice.GetAll())
                {
                    OpenInput(inputDevice);
                }

                foreach (OutputDevice outputDevice in OutputDevice.GetAll())
                {
                    // Outputs found by a scan are opened as active, which also promotes any
                    // matching pending output.
                    OpenOutput(outputDevice, true);
                }
            }

            /// <summary>
            /// Disposes every device in all three lists, each in its own try so one failure does
            /// not stop the rest; the lists themselves are not cleared.
            /// </summary>
            public void Close()
            {
                IsRunning = false;
                Logger.Log(DebugCategory.General, "Unregistering devices");
                // Unregister inputs
                foreach (InputDeviceRef inputRef in OpenInputs)
                {
                    try
                    {
                        ((IDisposable)inputRef.GetDevice())?.Dispose();
                        Logger.Log(DebugCategory.MidiInput, ResourceKeys.UJ(), (ResourceKeys.gQ(), inputRef.GetName()));
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(DebugCategory.MidiInput, ResourceKeys.Uj() + inputRef.GetName(), ex);
                    }
                }

                // Unregister outputs
                foreach (OutputDeviceRef outputRef in OpenOutputs)
                {
                    try
                    {
                        // The log entry is written before Dispose, while for inputs and pending
                        // outputs it is written after.
                        OutputDevice outputDevice = outputRef.GetDevice();
                        Logger.Log(DebugCategory.MidiOutput, ResourceKeys.UK(), (ResourceKeys.gQ(), outputRef.GetName()));
                        outputDevice?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(DebugCategory.MidiOutput, ResourceKeys.Uk() + outputRef.GetName(), ex);
                    }
                }
                foreach (OutputDeviceRef outputRef in PendingOutputs)
                {
                    try
                    {
                        ((IDisposable)outputRef.GetDevice())?.Dispose();
                        Logger.Log(DebugCategory.MidiOutput, ResourceKeys.UL(), (ResourceKeys.gQ(), outputRef.GetName()));
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(DebugCategory.MidiOutput, ResourceKeys.Ul() + outputRef.GetName(), ex);
                    }
                }
            }

            // Returns whether the input device is successfully registered or not
            public bool OpenInput(InputDevice inputDevice)
            {
                InputDeviceRef? inputRef = null;
                try
                {
                    Exception? exception;
                    if (!InputDeviceRef.TryCreate(inputDevice, out inputRef, out exception))
                    {
                        // Invalid device
                        Logger.Log(DebugCategory.MidiInput, ResourceKeys.UM(), exception);
                        return false;
                    }

                    // Unselected devices return false without being recorded as failed.
                    if (!SettingsManager.CurrentSettings.InputDevices.Contains(inputRef.GetName()))
                    {
                        return false;
                    }

                    // See if the device is already registered. If so, do nothing else in this function
                    if (OpenInputs.Contains(inputRef))
                    {
                        // This check relies on InputDeviceRef equality to spot a device that is
                        // already open.
                        return true;
                    }

                    OpenInputs.Add(inputRef);

                    // The handler is attached before listening starts, so the first incoming
                    // events already reach OnEventReceived.
                    inputRef.GetDevice().EventReceived += OnEventReceived;
                    inputRef.GetDevice().StartEventsListening();

                    Logger.Log(DebugCategory.MidiInput, ResourceKeys.Um(), (ResourceKeys.gQ(), inputRef.GetName()));
                    return true;
                }
                catch (Exception ex)
                {
                    if (inputRef != null)
                    {
                        // A name is recorded only if the wrapper was created, since a failure
                        // inside TryCreate leaves no name to record.
                        FailedInputs.Add(inputRef.GetName());
                    }

                    Logger.Log(DebugCategory.MidiInput, "Could not register input device: " + (inputRef?.GetName() ?? ResourceKeys.Un()), ex);
                    return false;
                }
            }

            // Returns whether the output device is successfully registered or not
            public bool OpenOutput(OutputDevice outputDevice, bool isActive = true)
            {
                OutputDeviceRef? outputRef = null;
                try
                {
                    Exception? exception;
                    if (!OutputDeviceRef.TryCreate(outputDevice, out outputRef, out exception))
                    {
                        // Invalid device
                        Logger.Log(DebugCategory.MidiOutput, ResourceKeys.UO(), exception);
                        return false;
                    }

                    // As with inputs, only names in the OutputDevices setting are opened, and
                    // others return false without being marked failed.
                    if (!SettingsManager.CurrentSettings.OutputDevices.Contains(outputRef.GetName()))
                    {
                        return false;
                    }

                    Logger.Log(DebugCategory.MidiOutput, ResourceKeys.Uo(), (ResourceKeys.gQ(), outputRef.GetName()));

                    // See if the device is already registered. If so, do nothing else in this function
                    if (OpenOutputs.Contains(outputRef))
                    {
                        return true;
                    }

                    // A pending output asked for again as active moves to OpenOutputs. Asked for
                    // as pending again, it stays where it is.
                    if (PendingOutputs.Contains(outputRef))
                    {
                        if (isActive)
                        {
                            OpenOutputs.Add(outputRef);
                            PendingOutputs.Remove(outputRef);
                            return true;
                        } else
                        {
                            return true;
                        }
                    }

                    if (isActive)
                    {
                        OpenOutputs.Add(outputRef);
                    } else
                    {
                        PendingOutputs.Add(outputRef);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    if (outputRef != null)
                    {
                        FailedOutputs.Add(outputRef.GetName());
                    }
                    Logger.Log(DebugCategory.MidiOutput, "Could not register output device: " + (outputRef?.GetName() ?? ResourceKeys.Un()), ex);
                    return false;
                }
            }

            /// <summary>
            /// Catches any exception from listeners or sending and reports it, so it does not
            /// propagate into the device's event callback.
            /// </summary>
            private void OnEventReceived(object? sender, MidiEventReceivedEventArgs e)
            {
                try
                {
                    ReceiveEvent(sender, e);
                } catch (Exception ex) {
                    ErrorReporter.Log(ex, false);
                }
            }

            private void ReceiveEvent(object? sender, MidiEventReceivedEventArgs e)
            {
                // MIDI time code is dropped before the rate limit, so it is never counted.
                if (e.Event.EventType == MidiEventType.MidiTimeCode)
                {
                    return;
                }

                if (OperatingSystem.IsWindows())
                {
                    // Set this thread to highest
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                }

                InputDeviceRef inputRef;
                Exception? exception;
                // The sender is wrapped again for each event to find the source device by name; if
                // that fails, the event is dropped.
                if (!InputDeviceRef.TryCreate((InputDevice)sender!, out inputRef, out exception))
                {
                    Logger.Log(DebugCategory.MidiInput, ResourceKeys.Up(), exception);
                    return;
                }

                // Counts events per wall-clock second. E.g. with a limit of 3, the first three
                // events in a second are counted and the fourth is logged and dropped. The first
                // event in a new second resets the count to 1.
                if (DateTime.Now.Ticks / TimeSpan.TicksPerSecond == lastSecond)
                {
                    if (eventCounter >= SettingsManager.CurrentSettings.MaxMidiEventsPerSecond)
                    {
                        // Skip since it's been spammed
                        Logger.Log(DebugCategory.MidiInput, ResourceKeys.UQ(), (ResourceKeys.TZ(), e.Event.EventType), (ResourceKeys.gQ(), inputRef.GetName()));
                        return;
                    } else
                    {
                        eventCounter++;
                    }
                } else
                {
                    lastSecond = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
                    eventCounter = 1;
                }

                // The MidiMessage holds this event object itself, so listener edits change what is
                // sent.
                MidiMessage message = new MidiMessage(e.Event, inputRef);

                Logger.Log(DebugCategory.MidiInput, ResourceKeys.Uq(), (ResourceKeys.HD(), message), (ResourceKeys.SE(), message.Channel), (ResourceKeys.gQ(), message.Device!.GetName()));

                MessageReceived?.Invoke(message, null!);
                MessageInspected?.Invoke(message, null!);
                MessageFiltered?.Invoke(message, null!);
                MessageObserved?.Invoke(message, null!);

                // Listeners can stop sending by setting IsHandled; Targets set by them chooses the
                // outputs.
                if (!message.IsHandled)
                {
                    SendToOutputs(message);
                }

                // Fires for every message that passed the rate limit, even when it was handled or
                // nothing was sent.
                MessageDispatched?.Invoke(message, null!);
            }
        }
    }
}
