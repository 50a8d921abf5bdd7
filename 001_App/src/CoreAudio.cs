/*
 * Windows Core Audio (WASAPI) for SessionLocator, over NAudio's CoreAudioApi: the default playback
 * device (A().bM), the playback devices, and the audio sessions playing on a device with the
 * process each belongs to. Windows only; nothing here runs on other systems.
 */
using System;
using System.Collections.Generic;
using NAudio.CoreAudioApi;

public static partial class CoreAudio
{
    public static DeviceEnumerator A() => new DeviceEnumerator();

    public enum EDataFlow
    {
        eRender,
        eCapture,
        eAll
    }

    [Flags]
    public enum DEVICE_STATE
    {
        ACTIVE = 1,
        DISABLED = 2,
        NOTPRESENT = 4,
        UNPLUGGED = 8
    }

    public class DeviceEnumerator
    {
        private readonly MMDeviceEnumerator enumerator = new MMDeviceEnumerator();

        /// <summary>
        /// The default playback device.
        /// </summary>
        public AudioDevice bM => new AudioDevice(enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia));

        public IEnumerable<AudioDevice> A(EDataFlow flow, DEVICE_STATE state)
        {
            foreach (MMDevice device in enumerator.EnumerateAudioEndPoints((DataFlow)flow, (DeviceState)state))
            {
                yield return new AudioDevice(device);
            }
        }
    }

    public class AudioDevice
    {
        private readonly MMDevice device;

        public AudioDevice(MMDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// The device's name, e.g. "Speakers".
        /// </summary>
        public string b() => device.FriendlyName;

        public SessionManager A() => new SessionManager(device.AudioSessionManager);
    }

    public class SessionManager
    {
        private readonly AudioSessionManager manager;

        public SessionManager(AudioSessionManager manager)
        {
            this.manager = manager;
        }

        public SessionList A()
        {
            manager.RefreshSessions();
            return new SessionList(manager.Sessions);
        }
    }

    public class SessionList
    {
        private readonly SessionCollection sessions;

        public SessionList(SessionCollection sessions)
        {
            this.sessions = sessions;
        }

        public IEnumerable<AudioSession> A()
        {
            for (int i = 0; i < sessions.Count; i++)
            {
                yield return new AudioSession(sessions[i]);
            }
        }
    }

    public class AudioSession
    {
        private readonly AudioSessionControl control;

        public AudioSession(AudioSessionControl control)
        {
            this.control = control;
        }

        /// <summary>
        /// The id of the process playing this session.
        /// </summary>
        public uint a() => control.GetProcessID;
    }
}
