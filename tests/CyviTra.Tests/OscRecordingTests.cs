/*
 * Jobs E1, E2, F1 and F2: the OSC bridge relaying from the input ports of the settings to the output
 * ports, its tab and debug log; the recorder turning MIDI from a virtual input into .mid takes, its
 * tab, and the recordings page with its tiles, playback, archive and delete. Then the relay's
 * argument handling and targets, a failing handler, the rate limit, and how takes are split and
 * trimmed. OSC goes over real UDP on free 127.0.0.1 ports, as raw bytes from a plain socket; the
 * silence timeout is one second, set through the recording tab; takes are read back with NAudio.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Avalonia.Controls;
using Rectangle = Avalonia.Controls.Shapes.Rectangle;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using App.Model;
using App.Views;
using App.Views2;
using CyviTra.UI.Generic;
using Melanchall.DryWetMidi.Core;
using Views;
using Xunit;
using MainWindow = App.Views.MainWindow;
using NAudioMidi = NAudio.Midi;
using static CyviTra.Tests.ViewActions;

namespace CyviTra.Tests
{
    public class OscRecordingTests
    {
        private static readonly string MidiFolder = Path.Combine(TestApp.Root, "midi");

        private static MainWindow Window(MainWindow.TabPage page)
        {
            MainWindow window = MainWindow.Instance ?? new MainWindow();
            window.ShowAndActivate();
            window.MainTabs.SelectedIndex = (int)page;
            Dispatcher.UIThread.RunJobs();
            return window;
        }

        private static void AnswerYes(Action ask) => Click(Opened<Button>(ask, b => Equals(b.Content, MessageBoxResult.Yes)));

        private static int FreePort()
        {
            using UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        private static UdpClient Listen(int port) => new UdpClient(new IPEndPoint(IPAddress.Loopback, port));

        // An OSC 1.0 message as bytes, with int, float, string and bool arguments.
        private static byte[] Osc(string address, params object[] args)
        {
            static byte[] Padded(string s) => Encoding.ASCII.GetBytes(s).Concat(new byte[4 - s.Length % 4]).ToArray();
            static byte[] BigEndian(byte[] b) => BitConverter.IsLittleEndian ? b.Reverse().ToArray() : b;
            string tags = ",";
            List<byte> data = new();
            foreach (object arg in args)
            {
                switch (arg)
                {
                    case int i: tags += "i"; data.AddRange(BigEndian(BitConverter.GetBytes(i))); break;
                    case float f: tags += "f"; data.AddRange(BigEndian(BitConverter.GetBytes(f))); break;
                    case string s: tags += "s"; data.AddRange(Padded(s)); break;
                    case bool b: tags += b ? "T" : "F"; break;
                }
            }
            return Padded(address).Concat(Padded(tags)).Concat(data).ToArray();
        }

        // What reaches the socket within the wait, or once count messages have come.
        private static List<byte[]> Receive(UdpClient client, int count = int.MaxValue, int ms = 600)
        {
            List<byte[]> got = new();
            WaitFor(() =>
            {
                while (client.Available > 0)
                {
                    IPEndPoint from = null;
                    got.Add(client.Receive(ref from));
                }
                return got.Count >= count;
            }, ms);
            return got;
        }

        // The bridge with one free input and one free output port in the settings (or none), as the
        // tab leaves it after an edit, and a listener on the output; disposing puts all back.
        private sealed class OscRig : IDisposable
        {
            public readonly int Input = FreePort(), Output = FreePort();
            public readonly UdpClient Listener;
            private readonly UdpClient sender = new UdpClient();
            private readonly List<int> inputs, outputs;
            private readonly int max;

            public OscRig(int limit = 1000, bool ports = true)
            {
                Window(MainWindow.TabPage.settings);
                var s = SettingsManager.CurrentSettings;
                (inputs, outputs, max) = (s.InputOscPorts, s.OutputOscPorts, s.MaxOscEventsPerSecond);
                Listener = Listen(Output);
                s.MaxOscEventsPerSecond = limit;
                s.InputOscPorts = ports ? new List<int> { Input } : new List<int>();
                s.OutputOscPorts = ports ? new List<int> { Output } : new List<int>();
                OscBridge.ReconcileOutputPorts();
                OscBridge.ReconcileInputPorts();
            }

            public void Send(byte[] message) => sender.Send(message, message.Length, new IPEndPoint(IPAddress.Loopback, Input));

            public void Dispose()
            {
                var s = SettingsManager.CurrentSettings;
                (s.InputOscPorts, s.OutputOscPorts, s.MaxOscEventsPerSecond) = (inputs, outputs, max);
                OscBridge.CloseAllOutputs();
                OscBridge.CloseAllInputs();
                MainWindow.Instance.SettingsTabs.oscSettingsView.RefreshSettings();
                Listener.Dispose();
                sender.Dispose();
            }
        }

        [AvaloniaFact]
        public void BridgeRelaysAMessageFromTheInputPortToTheOutputPort()
        {
            using OscRig rig = new OscRig();
            byte[] message = Osc("/mix/fader", 42, 1.5f, "hello", true, false);
            rig.Send(message);
            Assert.Equal(message, Receive(rig.Listener, 1).Single());
        }

        [AvaloniaFact]
        public void TabOpensAndClosesPortsAndTheDebugLogShowsTheMessages()
        {
            using OscRig rig = new OscRig(ports: false);
            OscSettingsView tab = MainWindow.Instance.SettingsTabs.oscSettingsView;
            tab.RefreshSettings();
            void Enter(NumberListView list, int port)
            {
                list.inputBox.Text = port.ToString();
                list.inputBox.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
            }
            Enter(tab.OutputOscPortsEditor, rig.Output);
            Enter(tab.InputOscPortsEditor, rig.Input);
            Assert.Equal(new[] { rig.Input }, SettingsManager.CurrentSettings.InputOscPorts);
            Assert.Equal(new[] { rig.Output }, SettingsManager.CurrentSettings.OutputOscPorts);

            DebugLogWindow log = Opened<DebugLogWindow>(() => Click(tab.GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.Content, "PrintAllOscDebug"))));
            rig.Send(Osc("/tab/fader", 5));
            Assert.Single(Receive(rig.Listener, 1));
            Assert.True(WaitFor(() => log.logEditor.Text.Split('\n').Count(line => line.Contains("/tab/fader")) == 2), log.logEditor.Text);
            log.Window.Close();

            // Removing the port in the tab stops it listening: the port can be bound again.
            Click(tab.InputOscPortsEditor.entries[rig.Input].removeButton);
            Assert.Empty(SettingsManager.CurrentSettings.InputOscPorts);
            new UdpClient(rig.Input).Dispose();
        }

        [AvaloniaFact]
        public void RelayHandsOnBooleansAsBoolsAndSendsAMessageToItsOwnTargets()
        {
            using OscRig rig = new OscRig();
            OscEventArgs seen = null;
            EventHandler<OscEventArgs> watch = (s, e) => seen = e;
            OscBridge.MessageReceivedE += watch;
            rig.Send(Osc("/args", 7, 0.25f, "text", true, false));
            Assert.Single(Receive(rig.Listener, 1));
            OscBridge.MessageReceivedE -= watch;
            Assert.Equal(rig.Input, seen.SourcePort);
            Assert.Equal("/args", seen.Message.Prefix);
            Assert.Equal(new object[] { 7, 0.25f, "text", true, false }, seen.Message.Items);

            // Targets named by the message get it instead of the configured output; a port opened
            // on demand carries an idle expiry, a configured one none.
            int extra = FreePort();
            using UdpClient other = Listen(extra);
            OscBridge.SendMessage(new LabeledList("/out", new List<object> { false, 3, true }) { Indices = new List<int> { extra } });
            Assert.Equal(Osc("/out", false, 3, true), Receive(other, 1).Single());
            Assert.Empty(Receive(rig.Listener, ms: 200));
            Assert.NotNull(OscBridge.OutputPorts.Single(p => p.Port == extra).ExpiresAt);
            Assert.Null(OscBridge.OutputPorts.Single(p => p.Port == rig.Output).ExpiresAt);
        }

        [AvaloniaFact]
        public void AFailingHandlerDropsOnlyThatMessage()
        {
            using OscRig rig = new OscRig();
            EventHandler<OscEventArgs> fail = (s, e) => _ = e.Message.Prefix == "/bad" ? throw new InvalidOperationException() : 0;
            OscBridge.MessageReceivedA += fail;
            rig.Send(Osc("/bad", 1));
            rig.Send(Osc("/good", 2));
            List<byte[]> relayed = Receive(rig.Listener, ms: 400);
            OscBridge.MessageReceivedA -= fail;
            Assert.Equal(new[] { Osc("/good", 2) }, relayed);
        }

        [AvaloniaFact]
        public void RateLimitDropsABurstBeyondItAndRestartsAfterASecond()
        {
            using OscRig rig = new OscRig(limit: 3);
            Thread.Sleep(1100);
            for (int i = 0; i < 6; i++)
            {
                rig.Send(Osc("/burst", i));
            }
            Assert.Equal(new[] { 0, 1, 2 }.Select(i => Osc("/burst", i)), Receive(rig.Listener, ms: 400));
            Thread.Sleep(1100);
            rig.Send(Osc("/burst", 9));
            Assert.Single(Receive(rig.Listener, 1));
        }

        // Recording on, 100 BPM, 96 PPQ, a one-second silence timeout and at most 50 takes, set
        // through the recording tab, with a fresh session; disposing puts the settings back.
        private sealed class RecRig : IDisposable
        {
            private readonly (int, int, int, int, List<int>, bool) saved;

            public RecRig()
            {
                Window(MainWindow.TabPage.recordings);
                var s = SettingsManager.CurrentSettings;
                saved = (s.BPM, s.PPQ, s.MidiRecordingSilenceTimeout, s.MidiRecordingMaxSavedRecordings, s.MidiRecordingRecordedCC, s.MidiRecordingEnabled);
                MidiRecordingView tab = MidiRecordingView.Instance;
                tab.RecordingEnabledCheckBox.IsChecked = true;
                Click(tab.RecordingEnabledCheckBox);
                tab.BpmSlider.SetValue(100);
                tab.PpqSlider.SetValue(96);
                tab.SilenceTimeoutSlider.SetValue(1);
                tab.MaxSavedRecordingsSlider.SetValue(50);
                // The spinners' boxes report their new text a moment later, and reset the session again.
                WaitFor(() => false, 50);
                Assert.Equal((100, 96, 1), (s.BPM, s.PPQ, s.MidiRecordingSilenceTimeout));
            }

            public void Dispose()
            {
                var s = SettingsManager.CurrentSettings;
                (s.BPM, s.PPQ, s.MidiRecordingSilenceTimeout, s.MidiRecordingMaxSavedRecordings, s.MidiRecordingRecordedCC, s.MidiRecordingEnabled) = saved;
                MidiRecordingView.Instance.RefreshSettings();
            }
        }

        // One message through the recorder's handler, as the device session raises it.
        private static void Midi(MidiEventType type, int data1, int data2) => Recorder.OnMidiEvent(new MidiMessage(MidiHelper.CreateEvent(type, data1, data2, 0), null), null);

        // Splits the take as the split hotkey does; the saved take, or null.
        private static Recording Split()
        {
            Recording before = Recorder.LastRecording;
            // The session writes its events on background tasks.
            Thread.Sleep(50);
            Recorder.ResetSession();
            Dispatcher.UIThread.RunJobs();
            return Recorder.LastRecording == before ? null : Recorder.LastRecording;
        }

        private static Recording Take(int note)
        {
            Midi(MidiEventType.NoteOn, note, 100);
            Midi(MidiEventType.NoteOff, note, 0);
            return Split();
        }

        private static List<NAudioMidi.MidiEvent> Events(Recording take) => new NAudioMidi.MidiFile(take.File.FullName, false).Events[0].ToList();

        private static string Describe(NAudioMidi.MidiEvent e) => e switch
        {
            NAudioMidi.NoteOnEvent n => "on " + n.NoteNumber,
            NAudioMidi.NoteEvent n => "off " + n.NoteNumber,
            NAudioMidi.ControlChangeEvent c => "cc " + (int)c.Controller + " " + c.ControllerValue,
            _ => null
        };

        [AvaloniaFact]
        public void NotesFromAnInputBecomeATakeAfterTheSilenceTimeout()
        {
            using RecRig rig = new RecRig();
            string port = Path.Combine(MidiFolder, "Rec In.in");
            File.WriteAllText(port, "");
            var s = SettingsManager.CurrentSettings;
            (List<string> inputs, List<string> known) = (s.InputDevices, s.KnownInputDevices);
            s.KnownInputDevices = known.Append("Rec In").ToList();
            s.InputDevices = new List<string> { "Rec In" };
            MidiDeviceManager.RefreshDevices();
            try
            {
                Recording before = Recorder.LastRecording;
                File.AppendAllText(port, "90 3C 64\n");
                Thread.Sleep(250);
                File.AppendAllText(port, "80 3C 40\n90 40 50\n");
                Thread.Sleep(100);
                File.AppendAllText(port, "80 40 00\n");
                Stopwatch quiet = Stopwatch.StartNew();
                Assert.True(WaitFor(() => Recorder.LastRecording != before));
                Assert.True(quiet.ElapsedMilliseconds > 900);

                // In the user's documents, which the test has moved, whether the folder existed or not.
                Assert.StartsWith(TestApp.Root, Recorder.LastRecording.File.FullName);
                NAudioMidi.MidiFile file = new NAudioMidi.MidiFile(Recorder.LastRecording.File.FullName, false);
                Assert.Equal(96, file.DeltaTicksPerQuarterNote);
                Assert.Equal(600000, file.Events[0].OfType<NAudioMidi.TempoEvent>().Single().MicrosecondsPerQuarterNote);
                Assert.Equal(new[] { "off 60", "off 64", "on 60", "on 64" }, file.Events[0].Select(Describe).Where(d => d != null).Order());
                // The second note starts about 250 ms (40 ticks of 6.25 ms) after the first.
                Assert.InRange(file.Events[0].OfType<NAudioMidi.NoteOnEvent>().Single(n => n.NoteNumber == 64).AbsoluteTime, 30, 60);
            }
            finally
            {
                (s.InputDevices, s.KnownInputDevices) = (inputs, known);
                File.Delete(port);
                MidiDeviceManager.RefreshDevices();
            }
        }

        [AvaloniaFact]
        public void RecordingsPageShowsPlaysArchivesAndDeletesATake()
        {
            using RecRig rig = new RecRig();
            Midi(MidiEventType.NoteOn, 60, 100);
            Thread.Sleep(300);
            Midi(MidiEventType.NoteOff, 60, 0);
            Midi(MidiEventType.NoteOn, 64, 100);
            Thread.Sleep(150);
            Midi(MidiEventType.NoteOff, 64, 0);
            Recording take = Split();

            // The newest tile shows the take: the second note a row higher, starting (within a few
            // ticks) where the first ends.
            RecordingPanel page = MainWindow.Instance.RecordingsPage;
            SongTimelineControl tile = null;
            Assert.True(WaitFor(() => (tile = page.LeftTrackView.GetFirstItem())?.Song == take && tile.NotesDrawn));
            List<Rectangle> bars = tile.NoteCanvas.Children.OfType<Rectangle>().Where(r => r.Fill != Brushes.Transparent).ToList();
            Assert.Equal(2, bars.Count);
            Assert.True(Canvas.GetTop(bars[1]) < Canvas.GetTop(bars[0]));
            Assert.InRange(Canvas.GetLeft(bars[1]) - Canvas.GetLeft(bars[0]) - bars[0].Width, 0, bars[0].Width / 10);

            // Play moves the playhead across the tile until the take ends, then hides it. Play first
            // puts it at minus half its width while the image is still unmeasured, that is at 0,
            // which lies after the first frame's minus half width; samples there are left out.
            tile.Play(0);
            List<double> playhead = new();
            Assert.True(WaitFor(() =>
            {
                bool playing = take.IsPlaying();
                if (playing && tile.PlayheadImage.IsVisible && Canvas.GetLeft(tile.PlayheadImage) != 0)
                {
                    playhead.Add(Canvas.GetLeft(tile.PlayheadImage));
                }
                return !playing;
            }));
            Assert.True(playhead.Distinct().Count() > 3 && playhead.SequenceEqual(playhead.Order()), string.Join(" ", playhead));
            Assert.True(WaitFor(() => !tile.PlayheadImage.IsVisible));

            tile.SetChecked(true);
            AnswerYes(page.LeftTrackView.ConfirmDeleteSelected);
            Assert.True(take.Archived && take.File.DirectoryName == Recorder.ArchiveFolder);
            Assert.Same(take, page.RightTrackView.GetFirstItem().Song);

            // The Delete key asks, then deletes the selected take from disk and both galleries.
            AnswerYes(() => tile.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Delete }));
            Assert.False(File.Exists(take.File.FullName));
            Assert.DoesNotContain(take, Recorder.Recordings);
            Assert.NotEqual(take, page.LeftTrackView.GetFirstItem()?.Song);
            Assert.NotEqual(take, page.RightTrackView.GetFirstItem()?.Song);

            // A file whose two tracks play together lasts as long as its longer one: 320 ticks of 6.25 ms.
            string both = Path.Combine(TestApp.Root, "two tracks.mid");
            TrackChunk Track()
            {
                MidiEvent off = MidiHelper.CreateEvent(MidiEventType.NoteOff, 60, 0);
                off.DeltaTime = 320;
                return new TrackChunk { Events = { MidiHelper.CreateEvent(MidiEventType.NoteOn, 60, 100), off } };
            }
            new MidiFile { Chunks = { Track(), Track() } }.Write(both, true);
            tile.LoadSong(new Recording(new FileInfo(both)));
            Assert.Equal(wa.ResourceKeys.Zero() + "0" + wa.ResourceKeys.Colon() + wa.ResourceKeys.Zero() + "2", tile.DurationText.Text);
        }

        [AvaloniaFact]
        public void AHeldNoteOrPedalPostponesTheSilenceSplit()
        {
            using RecRig rig = new RecRig();
            Recording before = Recorder.LastRecording;
            Midi(MidiEventType.NoteOn, 60, 100);
            Thread.Sleep(1300);
            Assert.Same(before, Recorder.LastRecording);
            Midi(MidiEventType.ControlChange, 64, 127);
            Midi(MidiEventType.NoteOff, 60, 0);
            Thread.Sleep(1300);
            Assert.Same(before, Recorder.LastRecording);
            Midi(MidiEventType.ControlChange, 64, 0);
            Assert.True(WaitFor(() => Recorder.LastRecording != before));
            Assert.Equal(new[] { "cc 64 0", "cc 64 127", "off 60", "on 60" }, Events(Recorder.LastRecording).Select(Describe).Where(d => d != null).Order());
        }

        [AvaloniaFact]
        public void ATakeKeepsTheListedControllersAndDropsStrayReleasesAndPedalOnlyTakes()
        {
            using RecRig rig = new RecRig();
            MidiRecordingView.Instance.RecordedCcTextBox.Text = "7";
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(new[] { 7 }, SettingsManager.CurrentSettings.MidiRecordingRecordedCC);
            Midi(MidiEventType.ControlChange, 64, 127);
            Midi(MidiEventType.ControlChange, 64, 0);
            Assert.Null(Split());

            Midi(MidiEventType.NoteOff, 62, 0);
            Midi(MidiEventType.ControlChange, 5, 10);
            Midi(MidiEventType.ControlChange, 7, 20);
            Recording take = Take(60);
            Assert.Equal(new[] { "cc 7 20", "off 60", "on 60" }, Events(take).Select(Describe).Where(d => d != null).Order());
        }

        [AvaloniaFact]
        public void TakesBeyondTheMaximumAreDeletedOldestFirstButArchivedOnesStay()
        {
            using RecRig rig = new RecRig();
            Recording archived = Take(60);
            archived.SetArchived(true);
            MidiRecordingView.Instance.MaxSavedRecordingsSlider.SetValue(2);
            Recording b = Take(62), c = Take(64), d = Take(65);
            Assert.Equal(new[] { d, c }, Recorder.Recordings.Where(r => !r.Archived));
            Assert.False(File.Exists(b.File.FullName));
            Assert.True(File.Exists(c.File.FullName) && File.Exists(archived.File.FullName));

            // -1 keeps every take.
            MidiRecordingView.Instance.MaxSavedRecordingsSlider.SetValue(-1);
            Recording e = Take(67);
            Assert.Equal(new[] { e, d, c }, Recorder.Recordings.Where(r => !r.Archived));
            archived.Delete();
        }

    }
}
