/*
 * Captures MIDI input into an in-memory session, writes each take to a timestamped file, and keeps
 * the list of saved takes in step with the folders on disk. Recorder is a static hub. Initialize
 * loads the existing files, opens a MidiSession, starts a background silence monitor and
 * subscribes OnMidiEvent to the device manager. OnMidiEvent filters messages and hands them to the
 * current MidiSession, which stores them as ticks counted from the session's first event. Once
 * input has gone quiet, the monitor calls ResetSession, which saves the take through SaveSession
 * and opens a fresh session. Saved takes become Recording objects, newest first in Recordings, and
 * RecordingsChanged tells listeners what was added or removed.
 */
using A;
using App.Model;
using App.Views2;
using Avalonia;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using CyviTra;
using Melanchall.DryWetMidi.Common;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Interaction;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Views;
using wa;

namespace App.Views
{
    /// <summary>
    /// All state is static and is touched from the MIDI callback, the monitor task and the UI
    /// thread; the only locks in this class guard ActiveMIDINotes, and MidiSession locks its own
    /// writes.
    /// </summary>
    class Recorder
    {
        /// <summary>
        /// ArchiveFolder is a subfolder of RecordingsFolder, so LoadRecordings reads both, and a
        /// Recording marks itself Archived by comparing its directory with ArchiveFolder. The
        /// documents folder is not verified, as for the scripts folder: where it does not exist yet
        /// (Linux) the check would give an empty path and put the takes in the working directory.
        /// </summary>
        public static string RecordingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), ResourceKeys.M(), ResourceKeys.CA());
        public static string ArchiveFolder = Path.Combine(RecordingsFolder, ResourceKeys.Ca());
        /// <summary>
        /// Kept newest first: LoadRecordings sorts by descending creation time and SaveSession
        /// inserts at index 0, and TrimRecordings relies on this order when it deletes from the
        /// end.
        /// </summary>
        public static List<Recording> Recordings = new();
        /// <summary>
        /// Set by SaveSession; when it is null or its file is gone, PlayLastRecording falls back to
        /// the newest file in RecordingsFolder.
        /// </summary>
        public static Recording LastRecording = null;
        public static SampleSynth Translator = new();
        public static MidiSession CurrentSession;
        public static EventHandler RecordingsChanged;
        public static EventHandler RecordingMoved;
        /// <summary>
        /// Stamped each time an event is recorded; MonitorSilence measures the quiet period from
        /// this value and uses it to tell one burst of playing from the next.
        /// </summary>
        static DateTime LatestMIDITime = DateTime.Now;
        /// <summary>
        /// Note numbers currently held down; locked because the MIDI callback writes it while the
        /// monitor task reads its count.
        /// </summary>
        static List<int> ActiveMIDINotes = new();
        /// <summary>
        /// True only while the last CC 64 value was exactly 127, so any other pedal value counts as
        /// released and lets the silence monitor save.
        /// </summary>
        static bool SustainPressed = false;

        /// <summary>
        /// Any other event type is ignored by both OnMidiEvent and MidiSession.AddEvent; all of
        /// these are channel events, which the cast in AddEvent's channel rewrite depends on.
        /// </summary>
        public static List<MidiEventType> RecordedEventTypes = new()
        {
            MidiEventType.NoteOn,
            MidiEventType.NoteOff,
            MidiEventType.ControlChange,
            MidiEventType.PitchBend,
            MidiEventType.NoteAftertouch,
            MidiEventType.ChannelAftertouch,
        };

        /// <summary>
        /// Volatile so the monitor task sees the flag that Shutdown sets from another thread.
        /// </summary>
        static volatile bool SilenceMonitorStopped = false;

        /// <summary>
        /// The order matters: the folders and the list exist before a session is opened, and the
        /// session exists before any MIDI message can arrive.
        /// </summary>
        public static void Initialize()
        {
            DirectoryInfo di = new DirectoryInfo(RecordingsFolder);
            if (!di.Exists)
            {
                di.Create();
            }
            LoadRecordings();
            CreateSession();
            StartSilenceMonitor();
            // Subscribing last means OnMidiEvent never runs while CurrentSession is still null.
            MidiDeviceManager.MessageDispatched += OnMidiEvent;
        }


        /// <summary>
        /// Saves the pending take before stopping the monitor; the monitor loop exits on its next
        /// pass, within about 100 ms.
        /// </summary>
        public static void Shutdown()
        {
            SaveSession();
            SilenceMonitorStopped = true;
        }

        public static void SetRecordingEnabled(bool enabled)
        {
            SettingsManager.CurrentSettings.MidiRecordingEnabled = enabled;
            if (!enabled)
            {
                // Turning recording off flushes the take in progress to disk and leaves an empty
                // session behind.
                ResetSession();
            }
            // Invoke runs synchronously on the UI thread, so the caller waits until both views
            // have refreshed.
            Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
            {
                RecordingPanel.Instance.RefreshState();
                MidiRecordingView.Instance.RefreshSettings();
            });
        }

        public static void PlayLastRecording()
        {
            if (!SettingsManager.CurrentSettings.MidiRecordingEnabled)
            {
                return;
            }
            // Saving first makes the take in progress the LastRecording before it is offered for
            // dragging.
            ResetSession();
            if (LastRecording == null || !LastRecording.File.Exists)
            {
                // The fallback looks only at the top level of RecordingsFolder, because GetFiles
                // is not recursive, so archived takes are never picked here.
                DirectoryInfo di = new DirectoryInfo(RecordingsFolder);
                if (di.GetFiles().Length != 0)
                {
                    LastRecording = new((from x in new DirectoryInfo(RecordingsFolder).GetFiles() orderby x.CreationTime select x).Last());
                }
                else return;
            }
            // The window is hidden while the drag starts and restored afterwards.
            MainWindow.Instance.SaveAndHideWindow();
            // The file lookup is awaited: blocking the UI thread on it would hang the program.
            Avalonia.Threading.Dispatcher.UIThread.Invoke(async () =>
            {
                DataTransfer transfer = new DataTransfer();
                DataTransferItem item = new DataTransferItem();
                item.SetFile(await MainWindow.Instance.StorageProvider.TryGetFileFromPathAsync(LastRecording.File.FullName));
                transfer.Add(item);
                // A synthetic mouse press at (0, 0) starts a copy drag of the file; the returned
                // task is not awaited, so the window is restored as soon as the drag has begun.
                DragDrop.DoDragDropAsync(new PointerPressedEventArgs(null, new Pointer(0, PointerType.Mouse, true), null, new Point(0, 0), 0, PointerPointProperties.None, KeyModifiers.None, 1), transfer, DragDropEffects.Copy);
                MainWindow.Instance.RestoreSavedWindow();
            });
        }

        /// <summary>
        /// A new session is created even when SaveSession returns false, so an empty or pedal-only
        /// take is simply dropped.
        /// </summary>
        public static void ResetSession()
        {
            SaveSession();
            CreateSession();
        }

        /// <summary>
        /// MidiSession reads BPM and PPQ only in its constructor, so the reset is what makes a new
        /// value take effect; the current take is saved with the old timing.
        /// </summary>
        public static void SetBpm(int bpm)
        {
            SettingsManager.CurrentSettings.BPM = bpm;
            ResetSession();
        }

        public static void SetPpq(int ppq)
        {
            SettingsManager.CurrentSettings.PPQ = ppq;
            ResetSession();
        }

        /// <summary>
        /// No reset is needed here, because MonitorSilence reads the timeout on every pass; a value
        /// of 0 turns silence saving off.
        /// </summary>
        public static void SetSilenceTimeout(int timeout)
        {
            SettingsManager.CurrentSettings.MidiRecordingSilenceTimeout = timeout;
        }

        /// <summary>
        /// A value of -1 means no limit: TrimRecordings returns at once and LoadArchivedRecordings
        /// applies no cap.
        /// </summary>
        public static void SetMaxSavedRecordings(int value, bool enforce_now = false)
        {
            SettingsManager.CurrentSettings.MidiRecordingMaxSavedRecordings = value;
            if (enforce_now)
            {
                TrimRecordings();
            }
        }

        /// <summary>
        /// Walks from the end of the list, where the oldest take sits, down to index limit, and
        /// collects only takes that are not archived; archived takes are never deleted here but
        /// still hold their positions.
        /// </summary>
        public static void TrimRecordings()
        {
            // Delete all recordings up until the maximum allowed amount (if set)
            List<Recording> deleted_recordings = new();
            int recording_limit = SettingsManager.CurrentSettings.MidiRecordingMaxSavedRecordings;
            if (recording_limit == -1) return;
            // Example: with a limit of 2 and five entries, indices 4, 3 and 2 are examined and any
            // of them that are not archived are deleted.
            for (int i = Recordings.Count - 1; i >= recording_limit; i--)
            {
                Recording r = Recordings[i];
                if (r.Archived) continue;
                deleted_recordings.Add(r);
            }
            DeleteRecordings(deleted_recordings);
        }

        /// <summary>
        /// Playback is paused before each file is deleted, a file that is already gone is only
        /// dropped from the list, and RecordingsChanged fires even when the list is empty.
        /// </summary>
        public static void DeleteRecordings(List<Recording> recordings_to_delete)
        {
            foreach (Recording rec in recordings_to_delete)
            {
                if (rec.IsPlaying())
                {
                    rec.ClosePlayback();
                }
                if (File.Exists(rec.File.FullName))
                {
                    rec.File.Delete();
                }
                Recordings.Remove(rec);
            }
            RecordingsChanged?.Invoke(null, new RecordingsChangedEventArgs(new(), recordings_to_delete));
        }

        /// <summary>
        /// FileInfo.MoveTo updates rec.File to the new path, so later playback and deletion use the
        /// new location; it throws if a file with the same name already exists in the target
        /// folder.
        /// </summary>
        public static void MoveRecording(Recording rec, bool archived)
        {
            DirectoryInfo dir = archived ? new DirectoryInfo(ArchiveFolder) : new DirectoryInfo(RecordingsFolder);
            if (!dir.Exists)
            {
                dir.Create();
            }
            rec.File.MoveTo(Path.Combine(dir.FullName, rec.File.Name));
            // The moved recording is passed as the sender and the event args are null.
            RecordingMoved?.Invoke(rec, null);
        }

        // Searches the archive folder and returns a list of all contained valid MIDI files
        public static List<Recording> LoadArchivedRecordings()
        {
            // The cap keeps the newest files by creation time and is applied before the extension
            // filter, so it counts every file in the folder.
            List<Recording> new_recordings = new();
            DirectoryInfo di = new DirectoryInfo(ArchiveFolder);
            if (!di.Exists) di.Create();
            List<FileInfo> files = new();
            files.AddRange(di.GetFiles());
            int maximum = SettingsManager.CurrentSettings.MidiRecordingMaxSavedRecordings;
            files = files.OrderByDescending(x => x.CreationTime).ToList();
            // Example: with a maximum of 10 and 15 files in the archive, only the 10 newest are
            // considered.
            if (maximum > -1 && files.Count > maximum)
            {
                files = files.GetRange(0, maximum);
            }
            foreach (FileInfo fi in files)
            {
                if (fi.Extension == ResourceKeys.bw())
                {
                    new_recordings.Add(new(fi));
                }
            }
            return new_recordings;
        }

        /// <summary>
        /// Merges the archive and main folders into one newest-first list, replaces Recordings as a
        /// whole and reports every entry as added.
        /// </summary>
        public static void LoadRecordings()
        {
            List<Recording> temp_recordings = new();
            DirectoryInfo di = new DirectoryInfo(RecordingsFolder);
            DirectoryInfo di_temp = new DirectoryInfo(ArchiveFolder);
            if (!di.Exists) di.Create();
            if (!di_temp.Exists) di_temp.Create();
            List<FileInfo> files = new();
            files.AddRange(di_temp.GetFiles());
            files.AddRange(di.GetFiles());
            foreach (FileInfo fi in files.OrderByDescending(x => x.CreationTime).ToList())
            {
                if (fi.Extension == ResourceKeys.bw())
                {
                    temp_recordings.Add(new(fi));
                }
            }
            Recordings = temp_recordings;
            RecordingsChanged?.Invoke(null, new RecordingsChangedEventArgs(temp_recordings, new()));
        }

        public static void CreateSession()
        {
            // The previous session is discarded without saving, so callers that need to keep it
            // call SaveSession first.
            CurrentSession = new MidiSession(ResourceKeys.a());
            Logger.Log(DebugCategory.Recording, ResourceKeys.bX());
        }

        public static void StartSilenceMonitor()
        {
            // Runs MonitorSilence in the background without awaiting it; the loop lives until
            // Shutdown sets SilenceMonitorStopped.
            Task.Factory.StartNew(MonitorSilence);
        }

        /// <summary>
        /// The sender is the MidiMessage itself, and handled messages are skipped; when
        /// PlayInstrument is on, events are sounded through Translator even while recording is off.
        /// </summary>
        public static void OnMidiEvent(object sender, EventArgs e)
        {
            MidiMessage message = (MidiMessage)sender;

            if (message.IsHandled)
            {
                return;
            }
            MidiEventType new_recording_midi_event_type = message.Event.EventType;

            if (RecordedEventTypes.Contains(new_recording_midi_event_type))
            {
                if (SettingsManager.CurrentSettings.PlayInstrument)
                {
                    Translator.HandleEvent(message);
                }
                // Only record if enabled
                if (SettingsManager.CurrentSettings.MidiRecordingEnabled)
                {
                    if (message.Event.EventType == MidiEventType.NoteOn || message.Event.EventType == MidiEventType.NoteOff)
                    {
                        lock (ActiveMIDINotes)
                        {
                            // A zero second data byte counts as a release; a release for a note
                            // that isn't tracked, such as one pressed before recording was
                            // enabled, returns early and is not recorded.
                            if (message.Data2 == 0)
                            {
                                if (ActiveMIDINotes.Contains(message.Data1))
                                {
                                    ActiveMIDINotes.Remove(message.Data1);
                                }
                                else return;
                            }
                            else
                            {
                                if (!ActiveMIDINotes.Contains(message.Data1))
                                {
                                    ActiveMIDINotes.Add(message.Data1);
                                }
                            }
                        }
                    }
                    else if (message.Event.EventType == MidiEventType.ControlChange)
                    {
                        // A -1 in the recorded CC list means every controller is recorded; CC 64
                        // is always recorded because it drives SustainPressed.
                        List<int> recording_cc = new(SettingsManager.CurrentSettings.MidiRecordingRecordedCC);
                        if (message.Data1 == 64)
                        {
                            SustainPressed = message.Data2 == 127;
                        }
                        else if (!recording_cc.Contains(message.Data1) && !recording_cc.Contains(-1))
                        {
                            return;
                        }
                    }
                    // The timestamp is updated before the event is added, so the monitor's quiet
                    // period always starts from the last recorded event.
                    LatestMIDITime = DateTime.Now;
                    CurrentSession.AddEvent(message);
                }
            }
        }

        /// <summary>
        /// latest_writes holds the LatestMIDITime seen at the last save, so each burst of playing
        /// triggers exactly one ResetSession and an idle session is not saved again every 100 ms.
        /// </summary>
        static async Task MonitorSilence()
        {
            DateTime latest_writes = LatestMIDITime;
            while (!SilenceMonitorStopped)
            {
                int active_notes_count = 0;
                lock (ActiveMIDINotes)
                {
                    active_notes_count = ActiveMIDINotes.Count;
                }
                int timeout = SettingsManager.CurrentSettings.MidiRecordingSilenceTimeout;
                if (timeout != 0)
                {
                    DateTime now = DateTime.Now;
                    TimeSpan diff = now.Subtract(LatestMIDITime);
                    // Example: with a 5 s timeout, a save happens on the first pass more than 5 s
                    // after the last event, provided no notes are held and the sustain pedal is
                    // up; holding a note or the pedal postpones it.
                    if (diff.TotalSeconds > timeout && latest_writes != LatestMIDITime && active_notes_count == 0 && !SustainPressed)
                    {
                        latest_writes = LatestMIDITime;
                        Logger.Log(DebugCategory.Recording, ResourceKeys.UW());
                        ResetSession();
                    }
                }
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Returns false, saving nothing, when there is no session, when it holds no events, or
        /// when it holds only pedal data; on success it updates LastRecording and Recordings and
        /// trims old takes.
        /// </summary>
        public static bool SaveSession()
        {
            Logger.Log(DebugCategory.Recording, ResourceKeys.bx());
            if (CurrentSession == null)
            {
                Logger.Log(DebugCategory.Recording, ResourceKeys.bY());
                return false;
            }

            MidiFile mf = CurrentSession.BuildMidiFile();
            if (mf == null || mf.Chunks == null || mf.Chunks.Count == 0)
            {
                Logger.Log(DebugCategory.Recording, ResourceKeys.by());
                return false;
            }

            List<int> recording_cc = new(SettingsManager.CurrentSettings.MidiRecordingRecordedCC);
            // HasEvent with {64} asks for a controller other than 64, so a take made only of
            // sustain-pedal changes is discarded unless the recorded CC list includes 64 or -1.
            if (!CurrentSession.HasEvent(MidiEventType.NoteOn) && !CurrentSession.HasEvent(MidiEventType.ControlChange, new int[] { 64 }) && !recording_cc.Contains(-1) && !recording_cc.Contains(64))
            {
                Logger.Log(DebugCategory.Recording, ResourceKeys.bZ());
                return false;
            }
            LastRecording = CurrentSession.SaveToFile();
            // Inserted before trimming so the new take counts toward the limit and older
            // unarchived takes are removed instead.
            Recordings.Insert(0, LastRecording);
            RecordingsChanged?.Invoke(null, new RecordingsChangedEventArgs(new() { LastRecording }, new()));
            // Throw away old recordings to not exceed limit (if set)
            TrimRecordings();
            Logger.Log(DebugCategory.Recording, ResourceKeys.bz(), (ResourceKeys.BN(), $"{LastRecording.File.FullName}"));

            return true;
        }
    }

    /// <summary>
    /// Carries the recordings added and removed in one change; the lists are never null but may be
    /// empty.
    /// </summary>
    class RecordingsChangedEventArgs : EventArgs
    {
        public readonly List<Recording> Added;
        public readonly List<Recording> Removed;

        public RecordingsChangedEventArgs(List<Recording> added, List<Recording> removed)
        {
            Added = added;
            Removed = removed;
        }
    }

    /// <summary>
    /// Collects one take as timed events in a single track, with times in ticks counted from the
    /// session's first event and tempo fixed when the session is built.
    /// </summary>
    public class MidiSession
    {
        /// <summary>
        /// Each new session takes the current value of this shared counter as its Id and increments
        /// it.
        /// </summary>
        public static int NextSessionId = 0;
        public int Id;
        public string Name;
        public DateTime? FirstEventTime;
        public int Bpm;
        public int Ppq;
        public double MillisecondsPerTick;
        /// <summary>
        /// Edits made through Objects reach Track.Events only when BuildMidiFile calls SaveChanges.
        /// </summary>
        public TimedObjectsManager TimedObjects;

        public TimedObjectsCollection<ITimedObject> Objects;
        public MidiFile Document = new MidiFile();
        public TrackChunk Track = new TrackChunk();
        /// <summary>
        /// Serialises the background WriteEvent tasks with BuildMidiFile so the collection is never
        /// flushed while an event is being added.
        /// </summary>
        object SyncRoot = new();

        public MidiSession(string name = "")
        {
            Id = NextSessionId;
            NextSessionId++;
            Name = name;
            Document.Chunks.Add(Track);
            Bpm = SettingsManager.CurrentSettings.BPM;
            Ppq = SettingsManager.CurrentSettings.PPQ;
            // BPM and PPQ are copied once, so later changes to the settings do not affect this
            // session.
            MillisecondsPerTick = MidiHelper.GetMsPerTick(Bpm, Ppq);
            Document.TimeDivision = new TicksPerQuarterNoteTimeDivision((short)Ppq);
            // The tempo is in microseconds per quarter note, clamped to the 24-bit range of a
            // tempo event; for example, 120 BPM gives 60000000 / 120 = 500000.
            TempoMapManagingUtilities.ReplaceTempoMap(Document, TempoMap.Create(Document.TimeDivision, new Tempo(Math.Clamp(60000000 / Bpm, 1, 16777215))));
            // Made after the tempo event is in the track, so SaveChanges writes it back too.
            TimedObjects = new(Track.Events, ObjectType.TimedEvent, null, null);
            Objects = TimedObjects.Objects;
        }

        /// <summary>
        /// Drops unsupported event types, timestamps the event on the calling thread and writes it
        /// on a background task.
        /// </summary>
        public void AddEvent(MidiMessage message)
        {
            if (!Recorder.RecordedEventTypes.Contains(message.Event.EventType))
            {
                return;
            }

            // The time is taken here, before the task is queued, so a delay in starting the task
            // does not shift the event's position.
            DateTime time = DateTime.Now;
            if (!FirstEventTime.HasValue)
            {
                FirstEventTime = time;
            }

            // Setting the channel to 0 changes the incoming event object itself rather than a
            // copy.
            if (SettingsManager.CurrentSettings.MidiRecordingCombineChannels)
            {
                switch (message.Event.EventType)
                {
                    case MidiEventType.NoteOff:
                    case MidiEventType.NoteOn:
                    case MidiEventType.ControlChange:
                    case MidiEventType.PitchBend:
                    case MidiEventType.NoteAftertouch:
                    case MidiEventType.ChannelAftertouch:
                        ((ChannelEvent)message.Event).Channel = (FourBitNumber)0;
                        break;
                }
            }

            Task.Factory.StartNew(WriteEvent);

            void WriteEvent()
            {
                lock (SyncRoot)
                {
                    // Ticks are the elapsed milliseconds divided by MillisecondsPerTick and then
                    // rounded; for example, with 2.5 ms per tick, an event 1000 ms after the first
                    // lands at tick 400.
                    TimedEvent te = new TimedEvent(message.Event, (long)Math.Round(time.Subtract(FirstEventTime.Value).TotalMilliseconds / MillisecondsPerTick));
                    Objects.Add(te);
                    Logger.Log(DebugCategory.Recording, ResourceKeys.TE(), (ResourceKeys.Te(), te.Time), (ResourceKeys.HD(), message));
                }
            }
        }

        /// <summary>
        /// Returns the session's own Document rather than a copy, or null when no event has been
        /// recorded.
        /// </summary>
        public MidiFile BuildMidiFile()
        {
            lock (SyncRoot)
            {
                TimedObjects?.SaveChanges();
                if (Track.GetTimedEvents().Count() == 0 || FirstEventTime == null)
                {
                    return null;
                }
                return Document;
            }
        }

        public Recording SaveToFile()
        {
            MidiFile midiFile = BuildMidiFile();
            if (midiFile == null)
            {
                return null;
            }
            // The file name comes from the local time of the first event, formatted with a
            // resource-key pattern.
            DateTime dt = FirstEventTime.Value.ToLocalTime();
            string get_file = dt.ToString(ResourceKeys.CB());
            DirectoryInfo di = new DirectoryInfo(Recorder.RecordingsFolder);
            if (!di.Exists)
            {
                di.Create();
            }
            int i = 1;
            // On a name clash, the separator and counter are appended to the name after
            // RemoveSuffix, and i counts up 1, 2, 3 until the path is free.
            while (File.Exists(Path.Combine(di.FullName, get_file + ResourceKeys.bw())))
            {
                get_file = NameNormalizer.RemoveSuffix(get_file, ResourceKeys.Cb()) + ResourceKeys.Cb() + i.ToString();
                i++;
            }

            FileInfo file = new FileInfo(Path.Combine(di.FullName, get_file + ResourceKeys.bw()));
            // The file is written as a multi-track MIDI file with the overwrite flag off.
            midiFile.Write(file.FullName, false, MidiFileFormat.MultiTrack, null);
            return new Recording(file);
        }

        /// <summary>
        /// With controller_numbers given, this is true only for a control change whose number is
        /// not in the list; for example, {64} matches a CC 7 event but not a take containing only
        /// CC 64.
        /// </summary>
        public bool HasEvent(MidiEventType type, int[] controller_numbers = null)
        {
            MidiFile mf = BuildMidiFile();
            if (mf == null)
            {
                return false;
            }
            foreach (MidiChunk chunk in mf.Chunks)
            {
                foreach (MidiEvent evnt in ((TrackChunk)chunk).Events)
                {
                    if (evnt.EventType == type)
                    {
                        if (controller_numbers != null)
                        {
                            if (evnt.EventType != MidiEventType.ControlChange)
                            {
                                continue;
                            }
                            ControlChangeEvent cc = (ControlChangeEvent)evnt;
                            if (controller_numbers.Contains((byte)cc.ControlNumber))
                            {
                                continue;
                            }
                            return true;
                        }
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Wraps one saved MIDI file and holds at most one MidiPlayer for it.
    /// </summary>
    public class Recording
    {
        public FileInfo File;
        public DateTime Created;
        public bool Archived;
        public MidiPlayer Playback;

        public Recording(FileInfo fi)
        {
            // Throws ArgumentNullException for a missing file or a wrong extension as well as for
            // null.
            if (fi == null || !fi.Exists || !fi.Name.EndsWith(ResourceKeys.bw()))
            {
                throw new ArgumentNullException(ResourceKeys.CC());
            }
            File = fi;
            Created = fi.CreationTime;
            // This is an exact string comparison of the directory paths.
            Archived = fi.DirectoryName == Recorder.ArchiveFolder;
        }

        public void SetArchived(bool archived)
        {
            if (archived == Archived) return;
            // The flag is set before the file is moved, so listeners to RecordingMoved already see
            // the new state.
            Archived = archived;
            Recorder.MoveRecording(this, archived);
        }

        // Deletes the recording from disk
        public void Delete()
        {
            Recorder.DeleteRecordings(new() { this });
        }

        // Returns new Playback of file or same if already exists
        public MidiPlayer GetPlayback()
        {
            if (Playback == null)
            {
                MidiFile midiFile;
                if (!TryRead(out midiFile))
                {
                    return null;
                }
                Playback = new MidiPlayer(midiFile, Recorder.Translator);
            }
            return Playback;
        }

        // Returns new PlaybackRecording and forces start if already playing
        public MidiPlayer LoadPlayback()
        {
            if (Playback != null)
            {
                Playback.Pause();
            }
            MidiFile midiFile;
            if (!TryRead(out midiFile))
            {
                // When reading fails, the previous player is returned, now paused, or null if
                // there was none.
                return Playback;
            }
            Playback = new MidiPlayer(midiFile, Recorder.Translator);
            Playback.Play();
            return Playback;
        }

        // Tells Playback to stop
        public void ClosePlayback()
        {
            if (Playback != null)
            {
                Playback.Pause();
            }
        }

        // Return whether this recording is playing back
        public bool IsPlaying()
        {
            if (Playback == null)
            {
                return false;
            }
            return Playback.IsPlaying;
        }

        // Block until Playback has finished
        public void WaitUntilStopped()
        {
            while (this.IsPlaying())
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Any read error, such as a missing or corrupt file, is swallowed and reported only
        /// through the false return value.
        /// </summary>
        public bool TryRead(out MidiFile midiFile)
        {
            try
            {
                midiFile = MidiFile.Read(File.FullName);
                return true;
            }
            catch
            {
                midiFile = null;
                return false;
            }
        }
    }
}
