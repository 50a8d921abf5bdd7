/*
 * Renders one recording as a fixed-size tile: a canvas with one shape per figure built from the
 * MIDI file, plus invisible white overlays for aftertouch and control-change figures that light up
 * as the playhead crosses them. Hovering shows the date, duration and action icons. Delete and
 * archive raise DeleteRequested or ToggleRequested first and fall back to a confirmation prompt
 * only when no handler marks the event handled. Play seeks and starts the recording's player,
 * registers the tile in the shared ActiveViews map by file name, and starts SongMonitor, which
 * waits for playback to stop and then calls Stop on the UI thread. Two scheduled tasks animate the
 * tile: one fades the overlays after selection, the other moves the playhead each frame from the
 * player's current tick. Named controls exist only after InitializeLayout, so most public methods
 * call it lazily first.
 */
using App.Model;
using App.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using CyviTra.UI.Generic;
using Melanchall.DryWetMidi.Core;
using SharpHook.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace App.Views2
{
    /// <summary>
    /// Large MIDI tiles that show up in MainWindow.
    /// </summary>
    public partial class SongTimelineControl : UserControl
    {
        //Colors
        public static Color FaintWhite = Color.FromArgb(10, 255, 255, 255);
        /// <summary>
        /// Alpha 25 over white is the hovered background, against FaintWhite when idle.
        /// </summary>
        public static Color SoftWhite = Color.FromArgb(25, 255, 255, 255);
        public static Color AccentColor = Color.FromArgb(180, 184, 231, 245);
        /// <summary>
        /// Maps a recording's file name to the tile playing it; Play adds the entry and Stop
        /// removes it, and Stop and SongMonitor return early when the entry is absent. The map is
        /// static and shared by every tile, so a later Play of the same file from another tile
        /// replaces the entry.
        /// </summary>
        public static Dictionary<string, SongTimelineControl> ActiveViews = new();

        /// <summary>
        /// These sizes include the 2 px border; InitializeLayout subtracts it, so the defaults give
        /// 591 by 86 canvases.
        /// </summary>
        public const int DefaultWidth = 595;
        public const int DefaultHeight = 90;
        /// <summary>
        /// Overlay regions for aftertouch and control-change figures, rebuilt by RebuildNotes and
        /// read every frame by both animations.
        /// </summary>
        private List<NoteRegion> WAYPOINT_BUTTONS = new();

        //Sessions
        public Recording Song = null;

        //Members
        public bool IsInitialized;
        public bool IsSelected;
        public bool IsHovered;
        public bool NotesDrawn;
        /// <summary>
        /// Runs for half a second after the tile is checked; AnimateIndicator sets every overlay to
        /// 1 minus progress, so the overlays flash fully visible and then fade to zero.
        /// </summary>
        public CallbackScheduledTask FlashAnimation;
        /// <summary>
        /// Frame callback for the playhead, scheduled by ShowPlaybackPosition and unscheduled by
        /// HidePlaybackIndicator.
        /// </summary>
        private CallbackScheduledTask animIndicatorC;
        public EventHandler SelectionChanged;
        public EventHandler DeleteRequested;
        public EventHandler ToggleRequested;
        public EventHandler PlaybackStarted;
        public EventHandler ClickRequested;
        /// <summary>
        /// Set by the pointer handlers while the playhead is dragged and read by AnimateSLERPS,
        /// which then leaves the dragged position alone.
        /// </summary>
        private volatile bool IsDraggingIndicator;

        //Constructors
        public SongTimelineControl()
        {
            // No recording here, so no notes are drawn until LoadSong or RebuildNotes runs.
            Height = DefaultHeight;
            Width = DefaultWidth;
            this.Song = null;
            InitializeLayout();
        }
        public SongTimelineControl(Recording session, int width = DefaultWidth, int height = DefaultHeight, bool initNow = true)
        {
            Height = height;
            Width = width;

            this.Song = session;
            // With initNow false, nothing is built until InitializeLayout, or a method that calls
            // it lazily, runs.
            if (initNow)
            {
                InitializeLayout();
                RebuildNotes();
            }
        }

        /// <summary>
        /// Initializes the tile.
        /// </summary>
        public void InitializeLayout()
        {
            // Makes the many lazy InitializeLayout calls cheap after the first one.
            if (IsInitialized)
                return;

            InitializeComponent(true);

            //Make contents fit
            IsInitialized = true;
            // Inner size excludes the border on both sides: with 595 by 90 and a thickness of 2,
            // the canvases become 591 by 86.
            double height = Height - OuterBorder.BorderThickness.Top - OuterBorder.BorderThickness.Bottom;
            double width = Width - OuterBorder.BorderThickness.Left - OuterBorder.BorderThickness.Right;
            NoteCanvas.Height = height;
            NoteCanvas.Width = width;
            BackgroundCanvas.Width = width;
            BackgroundCanvas.Height = height;
            PlayheadImage.IsVisible = false;
            // Centres the hidden playhead on x = 0, the same parked position that
            // HidePlaybackPosition restores.
            Canvas.SetLeft(PlayheadImage, PlayheadImage.Bounds.Width / 2 * -1);
            // IsInitialized is already true here; HideIcons and LoadSong call InitializeLayout
            // when it is false, so setting it earlier stops that recursion.
            HideIcons();
            BackgroundCanvas.Background = new SolidColorBrush(FaintWhite, 1);
            FlashAnimation = new CallbackScheduledTask(TimeSpan.FromSeconds(0.5), AnimateIndicator);
            animIndicatorC = new CallbackScheduledTask(TimeSpan.Zero, AnimateSLERPS);
            // Passing false only updates the texts; the full constructor calls RebuildNotes itself
            // afterwards.
            LoadSong(Song, false);
        }

        /// <summary>
        /// Updates the recording and (optionally) redraws its notes.
        /// </summary>
        public void LoadSong(Recording session, bool reassignFigures = true)
        {
            if (!IsInitialized) InitializeLayout();

            //Update sesssions properties
            this.Song = session;

            //Update Title
            DateText.Text = session == null ? ResourceKeys.Untitled() : $"{Song.Created.Year}{ResourceKeys.Colon()}{session.Created.Month}{ResourceKeys.Colon()}{Song.Created.Day}{ResourceKeys.Space()}{session.Created.Hour}{ResourceKeys.Colon()}{session.Created.Minute}";
            UpdateDuration();

            // False keeps the current figures, which InitializeLayout relies on before the
            // constructor's own RebuildNotes.
            if (reassignFigures)
                RebuildNotes();
        }

        /// <summary>
        /// Changes the durations indicator to display the recording's length.
        /// </summary>
        public void UpdateDuration()
        {
            // With no recording the previous duration text stays unchanged.
            if (!IsInitialized) return;
            if (Song == null)
            {
                return;
            }

            //Update durations
            MidiFile midiFile = null;
            Song.TryRead(out midiFile);

            //Create duration string from song duration
            TimeSpan duration = TimeSpan.FromMilliseconds(MidiHelper.GetFileDurationMs(midiFile));
            string minutes = Math.Floor(duration.TotalMinutes).ToString();
            string seconds = duration.Seconds.ToString();
            if (minutes.Length == 1)
                minutes = ResourceKeys.Zero() + minutes;
            if (seconds.Length == 1)
                seconds = ResourceKeys.Zero() + seconds;

            //Update displayed
            DurationText.Text = minutes + ResourceKeys.Colon() + seconds;
        }

        /// <summary>
        /// Renders rectangles to represent the notes of the recording,
        /// squeezed to fit the width and height.
        /// </summary>
        public void RebuildNotes()
        {
            // ClearNotes also removes the hit area, so the area is added again first. Its
            // transparent fill lets presses and drags reach the StackPanel handlers where no note
            // is drawn.
            if (!IsInitialized) InitializeLayout();
            ClearNotes();
            AddHitArea();

            //Clear waypoints
            WAYPOINT_BUTTONS = new List<NoteRegion>();

            //Render Figures to represent the midi
            if (Song != null && Song.TryRead(out MidiFile file))
            {
                // Figures are laid out within the canvas's integer pixel size; each result carries
                // a shape, its origin and its source.
                foreach (NoteRectangleBuilder.NoteRect r in new NoteRectangleBuilder(file, (int)BackgroundCanvas.Width, (int)BackgroundCanvas.Height).Build())
                {
                    // The tooltip includes the value only when r.Source.Event.EventType is NoteOn.
                    ControlExtensions2.SetTooltipText(r.Body, new EventTextBuilder(r.Source).WithIncludeValue(r.Source.Event.EventType == MidiEventType.NoteOn).Build());
                    NoteCanvas.Children.Add(r.Body);
                    Canvas.SetLeft(r.Body, r.Origin.X);
                    Canvas.SetTop(r.Body, r.Origin.Y);
                    r.Body.ZIndex = 0;
                    r.Body.Cursor = new Cursor(StandardCursorType.Cross);

                    //Make waypoints interactive and waypoint buttons
                    if (r.Source.Event.EventType == MidiEventType.NoteAftertouch || r.Source.Event.EventType == MidiEventType.ControlChange)
                    {
                        var r2 = new Avalonia.Controls.Shapes.Rectangle();
                        r2.Width = r.Body.Width;
                        r2.Height = r.Body.Height;
                        r2.Fill = Brushes.White;
                        r2.Opacity = 0;
                        r2.ZIndex = 1;
                        r2.Cursor = new Cursor(StandardCursorType.Cross);

                        ControlExtensions2.SetTooltipText(r2, new EventTextBuilder(r.Source).WithIncludeValue(false).Build());

                        NoteCanvas.Children.Add(r2);
                        Canvas.SetLeft(r2, r.Origin.X);
                        Canvas.SetTop(r2, r.Origin.Y);

                        // The span is rounded outward: origin 10.4 with width 3 gives StartX 10
                        // and EndX 14, a region width of 4.
                        WAYPOINT_BUTTONS.Add(new NoteRegion(r2, (int)Math.Floor(r.Origin.X), (int)Math.Ceiling(r.Origin.X + r2.Width)));
                    }
                }
            }
            NotesDrawn = true;
        }

        /// <summary>
        /// Clears the notes stored in NoteCanvas
        /// </summary>
        public void ClearNotes()
        {
            // Clearing also drops the hit area and overlays; RebuildNotes re-adds both.
            if (!IsInitialized) return;
            NotesDrawn = false;
            NoteCanvas.Children.Clear();
        }

        /// <summary>
        /// Adds a transparent rectangle covering the whole tile.
        /// </summary>
        private void AddHitArea()
        {
            var area = new Avalonia.Controls.Shapes.Rectangle();
            // Uses the control's full size, which is larger than the canvas by the border, so the
            // whole note area is covered.
            area.Width = Width;
            area.Height = Height;
            area.Fill = Brushes.Transparent;
            NoteCanvas.Children.Add(area);
        }

        /// <summary>
        /// Hides the texts, icons and background.
        /// </summary>
        public void HideIcons()
        {
            // Resets the idle background and hides every icon.
            if (!IsInitialized) InitializeLayout();


            //Styling
            BackgroundCanvas.Background = new SolidColorBrush(FaintWhite, 1);
            DateText.IsVisible = false;
            DurationText.IsVisible = false;
            PlayIcon.IsVisible = false;
            StopIcon.IsVisible = false;
            LockIcon.IsVisible = false;
            UnlockIcon.IsVisible = false;
            HandleIcon.IsVisible = false;

            //Buttons
            if (!IsSelected)
                SelectCheckBox.IsVisible = false;
        }

        /// <summary>
        /// Shows the timestamps, duration, icons, check button and background when the mouse enters.
        /// </summary>
        public void ShowControls()
        {
            if (!IsInitialized) InitializeLayout();

            // Icons depend on Song, so an empty tile stays in its hidden state.
            if (Song == null)
            {
                return;
            }

            UpdateDuration();
            BackgroundCanvas.Background = new SolidColorBrush(SoftWhite, 1);
            DateText.IsVisible = true;
            DurationText.IsVisible = true;
            // Play and Stop, and Lock and Unlock, share positions; exactly one of each pair is
            // shown, chosen from the current state, so calling this after a change refreshes them.
            PlayIcon.IsVisible = !Song.IsPlaying();
            StopIcon.IsVisible = Song.IsPlaying();
            LockIcon.IsVisible = Song.Archived;
            UnlockIcon.IsVisible = !Song.Archived;
            HandleIcon.IsVisible = true;
            SelectCheckBox.IsVisible = true;
        }

        /// <summary>
        /// Mouse enter and exit
        /// </summary>
        private void OnMouseEnter(object sender, PointerEventArgs e)
        {            
            // Empty tiles neither set IsHovered nor show controls.
            if (Song == null)
            {
                return;
            }

            IsHovered = true;
            ShowControls();
        }
        private void OnMouseExit(object sender, PointerEventArgs e)
        {
            IsHovered = false;
            HideIcons();
        }

        /// <summary>
        /// Highlights an icon under the mouse
        /// </summary>
        private void OnIconEnter(object sender, PointerEventArgs e)
        {
            (e.Source as Image).Opacity = 1;
        }
        private void OnIconExit(object sender, PointerEventArgs e)
        {
            (e.Source as Image).Opacity = 0.7;
        }

        /// <summary>
        /// Sets to checked or not and fires SelectionChanged.
        /// </summary>
        public void SetChecked(bool state, bool callback = false)
        {
            if (!IsInitialized) InitializeLayout();

            // Selecting gives an accent border and starts the overlay flash; deselecting clears
            // the border.
            if (state)
            {
                OuterBorder.BorderBrush = new SolidColorBrush(AccentColor, 1);
                FlashAnimation.Schedule(0);
            }
            else
            {
                OuterBorder.BorderBrush = Brushes.Transparent;
            }

            this.IsSelected = state;
            SelectCheckBox.IsChecked = state;
            // SelectionChanged is raised only when callback is false, which every caller in this
            // file passes.
            if (!callback) SelectionChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Prompts delete
        /// </summary>
        private void DeleteSession(object sender, PointerReleasedEventArgs e)
        {
            // A handler can set Handled to take over deletion; otherwise a Yes/No prompt sends its
            // answer to PromptResult_Delete.
            HandledEventArgs e2 = new();
            DeleteRequested?.Invoke(this, e2);
            if (e2.Handled) return;

            MessageBoxWindow.Create($"Session;Delete Session?", $"Session;Clear Confirmation", new MessageBoxResult[] { MessageBoxResult.Yes, MessageBoxResult.No }, PromptResult_Delete);
        }

        /// <summary>
        /// Archives the recording, or prompts before unarchiving it
        /// </summary>
        private void ToggleArchive(object sender, PointerReleasedEventArgs e)
        {
            HandledEventArgs e2 = new();
            ToggleRequested?.Invoke(this, e2);
            if (e2.Handled) return;

            // Archiving happens at once; unarchiving waits for Yes in PromptResult_Archive.
            if (Song.Archived)
                MessageBoxWindow.Create($"Session;Remove Looping?", $"Session;Clear Confirmation", new MessageBoxResult[] { MessageBoxResult.Yes, MessageBoxResult.No }, PromptResult_Archive);
            else
                Song.SetArchived(true);

            // Refreshes the lock icons now; after an unarchive prompt this runs before the answer
            // arrives.
            ShowControls();
        }

        /// <summary>
        /// Stops playback if playing, otherwise plays from the start
        /// </summary>
        private void PlayPause(object sender, PointerReleasedEventArgs e)
        {
            // Play always starts from tick 0; this toggle never resumes a stopped position.
            if (Song.IsPlaying())
            {
                Stop();
                return;
            }
            Play(0);
        }

        /// <summary>
        /// Selection with modifier keys, otherwise fires ClickRequested on left click.
        /// </summary>
        private void OnPressDrumCanvas(object sender, PointerPressedEventArgs e)
        {
            PointerPoint mouse = e.GetCurrentPoint(this);

            // Keys are read from the global key tracker. Control toggles selection and Shift only
            // adds to it, and either one takes precedence over the click.
            if (PressedKeyTracker.IsPressed(KeyCode.VcLeftControl) ||
                PressedKeyTracker.IsPressed(KeyCode.VcRightControl))
            {
                SetChecked(!IsSelected, false);
                return;
            }
            if (PressedKeyTracker.IsPressed(KeyCode.VcLeftShift) ||
                PressedKeyTracker.IsPressed(KeyCode.VcRightShift))
            {
                SetChecked(true, false);
                return;
            }

            // A plain left press raises ClickRequested with the pointer args, unless left Meta is
            // held, which on macOS starts a seek drag.
            if (mouse.Properties.IsLeftButtonPressed && !PressedKeyTracker.IsPressed(KeyCode.VcLeftMeta))
                ClickRequested?.Invoke(this, e);
        }
        private void OnDrumCanvasReleased(object sender, PointerReleasedEventArgs e)
        {
            // Only a drag started in OnDrumCanvasDragged acts on release.
            if (IsDraggingIndicator)
            {
                PointerPoint mouse = e.GetCurrentPoint(NoteCanvas);
                IsDraggingIndicator = false;
                // X is clamped to the canvas and turned into a fraction, and anything under 5%
                // snaps to the start. For example, on a 591 px canvas x = 20 gives 0.034, which
                // becomes 0, while x = 295.5 gives 0.5, so 9600 total ticks seeks to 4800.
                double percent = Math.Min(NoteCanvas.Width, Math.Max(0, mouse.Position.X)) / NoteCanvas.Width;
                if (percent < 0.05)
                    percent = 0;
                long ts = (long)Math.Round(Song.Playback.TotalTicks * percent);

                // A playing recording is seeked and its indicator restarted; a stopped one starts
                // a new playback at the chosen tick.
                if(Song.IsPlaying())
                {
                    Song.Playback.SeekTo(ts);
                    ShowPlaybackPosition(ts);
                }
                else
                {
                    Play(ts);
                }

                // Clears the pause set when the drag began.
                Song.Playback.IsPaused = false;
            }
        }
        private void OnDrumCanvasDragged(object sender, PointerEventArgs e)
        {
            PointerPoint mouse = e.GetCurrentPoint(NoteCanvas);
            // Moving with the right button held, or with left Meta held on macOS, counts as
            // seeking. Each move pauses playback and places the playhead's left edge at the
            // clamped x.
            if (mouse.Properties.IsRightButtonPressed || (OperatingSystem.IsMacOS() && PressedKeyTracker.IsPressed(KeyCode.VcLeftMeta)))
            {
                MidiPlayer player = Song?.GetPlayback();
                if (player == null) return;

                IsDraggingIndicator = true;
                player.IsPaused = true;
                PlayheadImage.IsVisible = true;
                Canvas.SetLeft(PlayheadImage, Math.Min(NoteCanvas.Width, Math.Max(0, mouse.Position.X)));
            }
        }

        /// <summary>
        /// Checkbox button click callback: toggles selection
        /// </summary>
        private void OnCheckboxClick(object sender, RoutedEventArgs e)
        {
            SetChecked(!IsSelected, false);
        }

        /// <summary>
        /// Starts playback
        /// </summary>
        public void Play(long tickStart = 0)
        {
            if (!IsInitialized) InitializeLayout();

            MidiPlayer player = Song?.GetPlayback();
            if (player == null)
            {
                return;
            }

            // Listeners are notified before the player seeks and starts.
            PlaybackStarted?.Invoke(this, null);

            player.SeekTo(tickStart);
            player.Play();

            ShowPlaybackPosition(tickStart);
            ShowControls();

            // The entry must exist before SongMonitor checks it after playback stops.
            ActiveViews[Song.File.Name] = this;
            // WaitUntilStopped blocks, so the monitor runs as a separate task instead of on the UI
            // thread.
            Task.Factory.StartNew(SongMonitor);
        }

        /// <summary>
        /// Places the on-screen MIDI playback indicator and starts its animation
        /// </summary>
        /// <param name="ticks"></param>
        private void ShowPlaybackPosition(long ticks = 0)
        {
            // The second call passes the played fraction of PlaybackTime: tick 4800 of 9600 with a
            // 20 s total passes 10 s. Math.Max keeps a zero-tick recording from dividing by zero.
            animIndicatorC.SetPeriod(PlaybackTime());
            Canvas.SetLeft(PlayheadImage, PlayheadImage.Bounds.Width / 2 * -1);
            PlayheadImage.IsVisible = true;

            animIndicatorC.ScheduleAfter((double)ticks / (double)Math.Max(Song.Playback.TotalTicks, 1L) * PlaybackTime());
        }

        /// <summary>
        /// Hides MIDI playback indicator
        /// </summary>
        private void HidePlaybackIndicator()
        {
            animIndicatorC.Unschedule();
            HidePlaybackPosition();
        }

        /// <summary>
        /// Total time of midi
        /// </summary>
        /// <returns></returns>
        private TimeSpan PlaybackTime()
        {
            // Milliseconds per tick come from the current settings' BPM and PPQ and are multiplied
            // by TotalTicks; the result is zero when there is no playback.
            return TimeSpan.FromMilliseconds(MidiHelper.GetMsPerTick((double)SettingsManager.CurrentSettings.BPM, (double)SettingsManager.CurrentSettings.PPQ) * (Song?.Playback == null ? 0L : Song.Playback.TotalTicks));
        }

        /// <summary>
        /// Stops playback
        /// </summary>
        public void Stop()
        {
            if (!IsInitialized) return;
            // Returns when this file is not registered, so a second Stop from SongMonitor after
            // the Stop button does nothing.
            if (!ActiveViews.ContainsKey(Song.File.Name)) return;

            // Removing the entry first lets SongMonitor see that playback has already been
            // stopped.
            ActiveViews.Remove(Song.File.Name);
            Song.ClosePlayback();
            HidePlaybackIndicator();
            // Refreshes the icons only while hovered, so the Play icon comes back.
            if (IsHovered) ShowControls();
        }

        /// <summary>
        /// Fades the waypoint overlays with time
        /// </summary>
        /// <param name="st"></param>
        private void AnimateIndicator(FrameProgress st)
        {
            foreach (NoteRegion wpbt in WAYPOINT_BUTTONS)
                wpbt.Shape.Opacity = 1 - st.Progress;
        }

        /// <summary>
        /// Moves the playback indicator and lights up waypoints it passes
        /// </summary>
        /// <param name="st"></param>
        private void AnimateSLERPS(FrameProgress st)
        {
            // Progress 1 means the scheduled span is over, so the playhead is hidden and reset.
            if (st.Progress == 1)
            {
                HidePlaybackPosition();
            }
            else
            {
                if (Song.IsPlaying() && !IsDraggingIndicator)
                {
                    //Move indicator
                    double pxCurX = (double)Song.Playback.GetCurrentTick() / (double)Math.Max(1L, Song.Playback.TotalTicks) * BackgroundCanvas.Bounds.Width;
                    Canvas.SetLeft(PlayheadImage, pxCurX - (PlayheadImage.Bounds.Width / 2));

                    BackgroundCanvas.Background = new SolidColorBrush(
                    Color.FromArgb(
                        (byte)Math.Round(((Math.Sin(st.ElapsedFrames / 35d) + 1) * 15)),
                        200, 200, 255),
                        1);

                    //View on screen if waypoint is hit
                    foreach (NoteRegion wpbt in WAYPOINT_BUTTONS)
                    {
                        // A region updates while the playhead is inside it or while it is still
                        // visible from an earlier pass.
                        if ((wpbt.StartX <= pxCurX && wpbt.EndX >= pxCurX) || (wpbt.Shape.Opacity > 0))
                        {
                            // Opacity falls with the squared distance from the region start
                            // divided by at least 100. For a 4 px region, it is 1 − 25/100 = 0.75
                            // at 5 px past the start and 0 at 10 px.
                            wpbt.Shape.Opacity = 1 - (Math.Pow((pxCurX - wpbt.StartX), 2) / Math.Max(100, Math.Pow(wpbt.Width, 2)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the playback indicator
        /// </summary>
        private void HidePlaybackPosition()
        {
            // Restores the idle state: playhead hidden and parked, faint background, all overlays
            // at zero.
            PlayheadImage.IsVisible = false;
            Canvas.SetLeft(PlayheadImage, PlayheadImage.Bounds.Width / 2 * -1);
            BackgroundCanvas.Background = new SolidColorBrush(FaintWhite, 1);

            //Reset opacity of figure animation
            for (int i2 = 0; i2 < WAYPOINT_BUTTONS.Count; i2++)
            {
                NoteRegion wp = WAYPOINT_BUTTONS[i2];
                wp.Shape.Opacity = 0;

            }
        }

        /// <summary>
        /// An overlay shape with its rounded pixel span; Width is EndX minus StartX.
        /// </summary>
        public class NoteRegion
        {
            public Rectangle Shape;
            public int StartX;
            public int EndX;
            public double Width;

            public NoteRegion(Rectangle shape, int startX, int endX)
            {
                this.Shape = shape;
                this.StartX = startX;
                this.EndX = endX;
                this.Width = EndX - startX;
            }
        }




        //Contextual controls
        private void PromptResult_Delete(MessageBoxResult result)
        {
            // Yes deletes the recording and passes it to Recorder.DeleteRecordings; the tile
            // itself is not removed here.
            if (result == MessageBoxResult.Yes)
            {
                Song.Delete();
                Recorder.DeleteRecordings(new List<Recording> { Song });
            }
        }
        private void PromptResult_Archive(MessageBoxResult result)
        {
            if (result == MessageBoxResult.Yes)
            {
                Song.SetArchived(false);
            }
        }

        /// <summary>
        /// Waits for playback to end, then stops on the UI thread
        /// </summary>
        private void SongMonitor()
        {
            // Blocks until the player stops. The registration check skips the stop when Stop
            // already ran or another tile took over the file.
            Song.WaitUntilStopped();

            // Invoke runs the check and Stop on the UI thread because Stop touches controls.
            Dispatcher.UIThread.Invoke(() =>
            {
                if (!ActiveViews.ContainsKey(Song.File.Name))
                    return;
                DoneAndError();
            });
        }

        /// <summary>
        /// Ends playback
        /// </summary>
        private void DoneAndError()
        {
            Stop();
        }
    }
}
