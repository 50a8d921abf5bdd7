/*
 * Builds a scrollable 128-note piano strip in which every note is a clickable key border holding a
 * one-key recorder, with a silence overlay on top that can be lit and faded. The key borders and
 * the overlays are kept in two dictionaries keyed by note number. Highlighting, accent colour and
 * the start scroll position all work through these dictionaries. Bindings, device, channel,
 * silencing and scroll offset are read from and written back to the shared AppConfig. Binding a
 * key clears that key from every other note and rebuilds the whole body, so the dictionaries are
 * repopulated with new controls.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using App.Model;
using App.Views2;
using CyviTra;
using CyviTra.Modifiers.Modifiers;
using CyviTra.UI.Generic;
using SharpHook.Data;
using System.Linq;

namespace App.Views
{
    public partial class KeyboardControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML: no keys are built, and sharedData and both dictionaries stay empty.
        /// </summary>
        public KeyboardControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Note number to the border that wraps that note's recorder. InitStartOffset uses it to
        /// find key positions, and ApplyAccentColor recolours it.
        /// </summary>
        private Dictionary<int, Border> pressKeyStates = new Dictionary<int, Border>();
        /// <summary>
        /// Note number to that note's silence overlay and the task that fades the overlay out.
        /// SetKeyHighlight drives both.
        /// </summary>
        private Dictionary<int, (Border borderOverlay, CallbackScheduledTask silenceTransition)> silenceKeyStates = new Dictionary<int, (Border borderOverlay, CallbackScheduledTask silenceTransition)>();

        /// <summary>
        /// The keyboard modifier whose AppConfig this control shows and edits.
        /// </summary>
        private KeyboardViewModel sharedData;

        public KeyboardControl(KeyboardViewModel sharedData)
        {
            pressKeyStates = new Dictionary<int, Border>();
            silenceKeyStates = new Dictionary<int, (Border borderOverlay, CallbackScheduledTask silenceTransition)>();
            this.sharedData = sharedData;

            InitializeComponent();

            // Turns the vertical wheel into horizontal scrolling at 30 px per unit. A delta of -1
            // moves the offset +30 to the right, and marking the event handled stops the viewer
            // from also scrolling vertically.
            KeysScrollViewer.PointerWheelChanged += (s, args) =>
            {
                KeysScrollViewer.Offset = KeysScrollViewer.Offset.WithX(KeysScrollViewer.Offset.X - (args.Delta.Y * 30));
                args.Handled = true;
            };

            InitBody();

            // The start offset is deferred to Loaded because TranslatePoint needs the keys to be
            // laid out first.
            Loaded += (s, args) =>
            {
                InitStartOffset();
            };

            KeysScrollViewer.ScrollChanged += (s, args) =>
            {
                // A zero offset is never stored, so the saved value stays as it was whenever the
                // offset reads 0.
                if (KeysScrollViewer.Offset.X != 0)
                {
                    this.sharedData.AppConfig.ScrollOffset = KeysScrollViewer.Offset.X;
                }
            };
        }

        private void InitBody()
        {
            // A null device name means the selector's label. PlayKeyOnMouseDown stores null in the
            // reverse case, so the two stay in step.
            MidiDevice.SelectedDevice = this.sharedData.AppConfig.InputMIDIDeviceName != null ? this.sharedData.AppConfig.InputMIDIDeviceName : MidiDevice.Label;
            ChannelSelector.SetSelectedChannel(this.sharedData.AppConfig.InputChannel);
            SilenceCheckBox.IsChecked = this.sharedData.AppConfig.SilenceMIDI;
            // Children and columns are cleared because InitBody runs again after a reset or an
            // override. Without this, the grids would gain another 128 columns on every run.
            WhiteKeyGrid.Children.Clear();
            NoteLabelGrid.Children.Clear();
            BlackKeyGrid.Children.Clear();

            WhiteKeyGrid.ColumnDefinitions.Clear();
            NoteLabelGrid.ColumnDefinitions.Clear();
            BlackKeyGrid.ColumnDefinitions.Clear();

            // Counts only white keys, so that NoteLabelGrid gets one column per white note.
            int shortenKeyIndex = 0;

            for (int i = 0; i < 128; i++)
            {
                int noteNumber = i;
                // Pitch classes 1, 3, 6, 8 and 10 are the sharps when 0 is C. For example, 61 % 12
                // = 1, so note 61 is black.
                bool isBlackKey = (i % 12) == 1 || (i % 12) == 3 || (i % 12) == 6 || (i % 12) == 8 || (i % 12) == 10;

                // Init Label
                Label keyLabel = new Label()
                {
                    Content = MidiHelper.ToNoteName(i),
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Foreground = WColours.KeySilenceColor,
                    FontSize = 7,
                    ZIndex = 100
                };

                WhiteKeyGrid.Children.Add(keyLabel);

                // WhiteKeyGrid gets one equal column per note, so each label sits in column i.
                WhiteKeyGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                Grid.SetColumn(keyLabel, i);

                // Init Button for editing Keys
                InputRecorderControl key = new InputRecorderControl()
                {
                    Margin = new Thickness(2),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Height = 30
                };

                key.SetIdleText(Strings.BIND);
                key.SetRecordingText(Strings.TAP);
                key.Background = Brushes.Transparent;
                key.SetDetectTriggers(false);
                key.SetRecordingMode(RecordingMode.Key);
                key.SetMaxKeyCount(1);

                // A stored entry always wins, even a null one, which shows an empty binding. Only
                // notes with no stored entry fall back to DefaultValues.
                if (this.sharedData.AppConfig.KeyValues.ContainsKey(i))
                {
                    KeyCode? keyValue = this.sharedData.AppConfig.KeyValues[i];
                    key.SetKeyInput(keyValue != null ? new List<KeyCode> { keyValue.Value } : new List<KeyCode>(), KeyAction.STROKE);
                }
                else if (MidiKeyboardModifierSettings.DefaultValues.ContainsKey(i))
                {
                    key.SetKeyInput(new List<KeyCode> { MidiKeyboardModifierSettings.DefaultValues[i] }, KeyAction.STROKE);
                }
                // noteNumber is a fresh per-iteration copy, so each handler reports its own note.
                // The handler fires on every recording state change, and OnKeyRecorded ignores the
                // start.
                key.AddRecordingStateChangedHandler((s, args) =>
                 {
                     OnKeyRecorded(key, noteNumber);
                 });

                // Uses the same 0.4-opacity brush rule as ApplyAccentColor, so a rebuild matches a
                // later recolour.
                var accentColorButtonBrush2 = this.sharedData.AppConfig.AccentColor != null ? new SolidColorBrush((Color)(this.sharedData.AppConfig.AccentColor), 0.4) : WColours.AccentColorSolid;
                var border = new Border
                {
                    BorderThickness = new Thickness(2),
                    CornerRadius = (CornerRadius)Application.Current.Resources[WControlThemeTokenKeys.UI_BORDER_SELECTED_ACCENT_COLORED_CORNER_RADIUS],
                    BorderBrush = accentColorButtonBrush2,
                    Background = isBlackKey ? WColours.KeyBlackBackground : WColours.KeyWhiteBackground
                };
                // A click anywhere on the key toggles recording, not just a click on the recorder
                // itself.
                border.PointerPressed += (s, args) =>
                {
                    key.SetRecording(!key.GetIsRecording());
                };
                border.PointerEntered += (s, args) =>
                {
                    border.Background = WColours.KeyPointerOverBackground;
                };
                border.PointerExited += (s, args) =>
                {
                    border.Background = isBlackKey ? WColours.KeyBlackBackground : WColours.KeyWhiteBackground;
                };
                border.Child = key;

                pressKeyStates[i] = border;

                // Copies the key's shape and starts invisible. Because it is not hit-test visible,
                // clicks pass through to the key border beneath it.
                var silenceBorderOverlay = new Border()
                {
                    BorderThickness = border.BorderThickness,
                    CornerRadius = border.CornerRadius,
                    BorderBrush = border.BorderBrush,
                    Background = WColours.KeySilenceColor,
                    Opacity = 0,
                    ZIndex = 15,
                    IsHitTestVisible = false,
                };

                // Opacity is 1 minus progress. At progress 0.25 the overlay shows at 0.75, and it
                // is gone by progress 1.
                var silenceTransition = new CallbackScheduledTask(this.sharedData.GetMilliseconds(), (process) =>
                {
                    silenceBorderOverlay.Opacity = 1 - process.Progress;
                });

                silenceKeyStates[i] = (silenceBorderOverlay, silenceTransition);

                var parent = new Panel();
                parent.Children.Add(border);
                parent.Children.Add(silenceBorderOverlay);

                // BlackKeyGrid gets a column for every note, so a black note i lands in column i
                // and the columns under white notes stay empty.
                BlackKeyGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });

                if (isBlackKey)
                {
                    BlackKeyGrid.Children.Add(parent);
                    Grid.SetColumn(parent, i);
                    Grid.SetRow(parent, 0);
                }
                else // white key;
                {
                    // White keys are packed into consecutive columns. Notes 0, 2 and 4 go to
                    // columns 0, 1 and 2, and the 128 notes give 75 columns.
                    NoteLabelGrid.Children.Add(parent);
                    NoteLabelGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });
                    Grid.SetColumn(parent, shortenKeyIndex);
                    shortenKeyIndex++;
                }
            }

            // Both per-note grids get a trailing half column, giving 128.5 star units in each.
            BlackKeyGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.5, GridUnitType.Star)
            });
            WhiteKeyGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.5, GridUnitType.Star)
            });
        }

        private void InitStartOffset()
        {
            KeysScrollViewer.InvalidateArrange();
            // -1 marks that no offset has been saved yet.
            if (this.sharedData.AppConfig.ScrollOffset != -1)
            {
                KeysScrollViewer.Offset = new Avalonia.Vector(this.sharedData.AppConfig.ScrollOffset, 0);
            }
            else
            {
                var keyOffsetInited = false;
                // Scrolls to the first note that has a non-null stored binding; a stored null does
                // not count.
                foreach (var keyIndex in pressKeyStates.Keys)
                {
                    if (this.sharedData.AppConfig.KeyValues.ContainsKey(keyIndex) && this.sharedData.AppConfig.KeyValues[keyIndex] != null)
                    {
                        var destinationPoint = pressKeyStates[keyIndex].TranslatePoint(new Avalonia.Point(0, 0), KeysScrollViewer);
                        if (destinationPoint != null)
                        {
                            KeysScrollViewer.Offset = KeysScrollViewer.Offset.WithX(destinationPoint.Value.X);
                        }
                        // Set even when TranslatePoint returned null, so in that case the defaults
                        // are not tried.
                        keyOffsetInited = true;
                        break;
                    }
                }

                if (!keyOffsetInited)
                {
                    // Otherwise scrolls to the first note with a default binding. A null
                    // translation ends the search without scrolling.
                    foreach (var keyIndex in pressKeyStates.Keys)
                    {
                        if (MidiKeyboardModifierSettings.DefaultValues.ContainsKey(keyIndex))
                        {
                            var destinationPoint = pressKeyStates[keyIndex].TranslatePoint(new Avalonia.Point(0, 0), KeysScrollViewer);
                            if (destinationPoint == null)
                            {
                                break;
                            }
                            KeysScrollViewer.Offset = KeysScrollViewer.Offset.WithX(destinationPoint.Value.X);
                            return;
                        }
                    }
                }
            }
        }

        public void SetKeyHighlight(int keyIndex, bool state)
        {
            // Runs synchronously on the UI thread, so callers on other threads can use it.
            // Unscheduling first stops a running fade from overwriting the opacity.
            Dispatcher.UIThread.Invoke(() =>
            {
                silenceKeyStates[keyIndex].silenceTransition.Unschedule();
                // True shows the overlay fully. False restarts the fade, so the note fades out
                // from full.
                if (state)
                {
                    silenceKeyStates[keyIndex].borderOverlay.Opacity = 1;
                }
                else
                {
                    silenceKeyStates[keyIndex].silenceTransition.Schedule(0);
                }
            });
        }

        /// <summary>
        /// Recolours the existing key borders and overlays. A later InitBody builds its brushes
        /// from AppConfig.AccentColor, not from this argument.
        /// </summary>
        public void ApplyAccentColor(Color? accentColor)
        {
            var accentColorButtonBrush = accentColor != null ? new SolidColorBrush((Color)accentColor, 0.4) : WColours.AccentColorSolid;

            foreach (var wrapper in pressKeyStates.Values)
            {
                wrapper.BorderBrush = accentColorButtonBrush;
            }

            foreach (var wrapper in silenceKeyStates.Values)
            {
                wrapper.borderOverlay.BorderBrush = accentColorButtonBrush;
            }
        }

        private void PlayKeyOnMouseDown(object? sender, RoutedEventArgs e)
        {
            // Stores null while the selector still shows its label, which InitBody turns back into
            // the label.
            this.sharedData.AppConfig.InputMIDIDeviceName = MidiDevice.MatchesLabel() ? null : MidiDevice.SelectedDevice;
        }

        private void PlayMidiKeyOnMouseDown(object? sender, RoutedEventArgs e)
        {
            this.sharedData.AppConfig.InputChannel = ChannelSelector.GetSelectedChannel();
        }

        /// <summary>
        /// On Yes, the stored bindings are replaced with an empty dictionary, so InitBody shows
        /// every note's default again. Cancel changes nothing.
        /// </summary>
        private void OnKeyStrokeReset(object? sender, RoutedEventArgs e)
        {
            MessageBoxWindow.Create(
                Strings.SURE_RESET_KEYS_MESSAGE,
                Strings.SURE_RESET_KEYS_CONFIRM,
                [MessageBoxResult.Yes, MessageBoxResult.Cancel],
                (result) =>
                {
                    if (MessageBoxResult.Yes == result)
                    {
                        this.sharedData.AppConfig.KeyValues = new System.Collections.Concurrent.ConcurrentDictionary<int, KeyCode?> { };
                        InitBody();
                    }
                });
        }
        private void SilenceMIDIOnMouseDown(object? sender, RoutedEventArgs e)
        {
            this.sharedData.AppConfig.SilenceMIDI = SilenceCheckBox.IsChecked.Value;
        }

        private void OnKeyRecorded(InputRecorderControl key, int index)
        {
            // Runs only when recording stops. The start of recording also raises this handler.
            if (key.GetIsRecording())
            {
                return;
            }

            var keyCodes = key.GetInputKeys();
            // An empty recording gives null, which stores the note as explicitly unbound.
            KeyCode? validateKey = !keyCodes.Any() ? null : keyCodes[0];
            List<int> overridedIndexes = new List<int>();

            if (validateKey != null)
            {
                foreach (var otherIndex in this.sharedData.AppConfig.KeyValues.Keys)
                {
                    if (this.sharedData.AppConfig.KeyValues[otherIndex] == validateKey)
                    {
                        this.sharedData.AppConfig.KeyValues[otherIndex] = null;
                        overridedIndexes.Add(otherIndex);
                    }
                }

                // Notes with no stored entry whose default is this key get an explicit null.
                // Without it, InitBody would restore their default and the key would map to two
                // notes.
                foreach (var otherIndex in MidiKeyboardModifierSettings.DefaultValues.Keys)
                {
                    if (MidiKeyboardModifierSettings.DefaultValues[otherIndex] == validateKey && !this.sharedData.AppConfig.KeyValues.ContainsKey(otherIndex))
                    {
                        this.sharedData.AppConfig.KeyValues[otherIndex] = null;
                        overridedIndexes.Add(otherIndex);
                    }
                }
            }

            this.sharedData.AppConfig.KeyValues[index] = validateKey;
            if (overridedIndexes.Any())
            {
                // The rebuild happens only when other notes changed, so their recorders show as
                // cleared. It also replaces every overlay in silenceKeyStates before the
                // highlights below.
                InitBody();
            }
            // Starts the fade on the recorded note and on each overridden note, so the user sees
            // which notes changed.
            SetKeyHighlight(index, false);

            foreach (var otherIndex in overridedIndexes)
            {
                SetKeyHighlight(otherIndex, false);
            }
        }
    }
}
