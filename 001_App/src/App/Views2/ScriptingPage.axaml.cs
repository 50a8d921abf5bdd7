/*
 * Code-behind for the script-editor settings page. Each control writes straight into
 * SettingsManager.CurrentSettings, and changes the editor must react to (font, size, colours) are
 * announced through the static SettingsChanged event. LoadSettings pushes stored values back into
 * the controls and rebuilds the colour rows from the shared CurrentScheme, with IsPopulating
 * raised so the font handler ignores selection changes it causes itself. Each colour row is cloned
 * from the sample row in markup, and its swatch opens a picker. Live picker edits go into
 * CurrentScheme, and accepting stores the scheme in settings. Reset and import replace the stored
 * scheme and reload the page, while export serialises it to the clipboard.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using System;
using static Avalonia.Controls.MenuItem;
using System.ComponentModel.DataAnnotations;
using System.Resources;
using System.Security.Policy;
using System.Windows;
using CyviTra;
using CyviTra.Scripting.Highlighting;
using Avalonia.Input.Platform;
using App.Views;
using App.Model;
using NAudio.Dsp;
using Newtonsoft.Json;
using SharpHook.Native;
using CyviTra.UI.Generic;
using AvaloniaEdit.Rendering;

namespace App.Views2
{
    public partial class ScriptSettingsView : UserControl
    {

        /// <summary>
        /// Raised with null sender and args after font, size or colour changes; the check-box
        /// handlers never raise it. Being static, it is shared by every instance of the view.
        /// </summary>
        public static EventHandler SettingsChanged;
        /// <summary>
        /// Shared working set of highlight colours. Picker edits land here first, and LoadSettings
        /// replaces it with a theme built from the stored scheme.
        /// </summary>
        public static HighlightTheme CurrentScheme = new HighlightTheme();

        /// <summary>
        /// True only while LoadSettings runs, so OnFontSelection can skip the SelectionChanged
        /// events that LoadSettings triggers by setting SelectedItem.
        /// </summary>
        public volatile bool IsPopulating = false;
        public string[] OptionLabels = {
            App.Views2.Resources.wifMapColor,
            App.Views2.Resources.wifMappedColor,
            App.Views2.Resources.wifComboColor,
            App.Views2.Resources.wifBackColor
        };

        public ScriptSettingsView()
        {
            this.InitializeComponent();
            // The font list must be filled before LoadSettings, which finds the stored font by
            // scanning FontFamilyComboBox.Items.
            InitializeColorsPanel();
            FontFamilyComboBox.ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel());
            LoadSettings();
        }


        /// <summary>
        /// Called again after a reset, an import or a cancelled picker, so it clears
        /// HighlightListPanel before adding rows to avoid duplicates.
        /// </summary>
        public void LoadSettings()
        {
            IsPopulating = true;
            OpenOnErrorCheckBox.IsChecked = SettingsManager.CurrentSettings.ScriptingOpenOnError;
            AutoCompleteCheckBox.IsChecked = SettingsManager.CurrentSettings.AlwaysShowAutoCompleteMenu;
            WebAccessCheckBox.IsChecked = SettingsManager.CurrentSettings.ScriptingAllowWebAccess;
            FileAccessCheckBox.IsChecked = SettingsManager.CurrentSettings.ScriptingAllowFileAccess;
            // The stored size is rounded and matched as text, so 12.4 is looked up as "12".
            // Math.Round rounds halves to even, so 12.5 also becomes "12".
            FontSizeComboBox.SelectedItem = ControlExtensions2.FindComboBoxItem(FontSizeComboBox, Math.Round(SettingsManager.CurrentSettings.ScriptEditorFontSize).ToString(), true);
            // If no item's Tag equals the stored name, the selection and preview font are left as
            // they were.
            foreach (ComboBoxItem Item in FontFamilyComboBox.Items)
            {
                if (Item.Tag as string == SettingsManager.CurrentSettings.ScriptEditorFontFamilyName)
                {
                    PreviewEditor.FontFamily = new FontFamily((string)Item.Tag);
                    FontFamilyComboBox.SelectedItem = Item;
                }
            }

            // Building from the stored scheme drops any picker colours that were never accepted,
            // which is how cancelling undoes live edits.
            CurrentScheme = new HighlightTheme(SettingsManager.CurrentSettings.ScriptEditorHighlightingScheme);
            ResetPreview();

            // This also removes the markup sample row. After that it serves only as a template
            // whose sizes, margins and tooltip AddHighlightingOption copies.
            HighlightListPanel.Children.Clear();
            // Add ScriptEditorHighlightingScheme.Scheme with Decorators. Clicking on them should open up a color picker
            foreach (HighlightProperty Color in Enum.GetValues(typeof(HighlightProperty)))
            {
                // One row per HighlightProperty value, in the order Enum.GetValues returns them.
                AddHighlightingOption(Color);
            }

            IsPopulating = false;
        }

        private void InitializeColorsPanel()
        {
            try
            {
                ComboBoxItem FontItem = null;
                // Each system font becomes an item whose Tag holds the name; LoadSettings and
                // OnFontSelection read Tag, not Content.
                foreach (var Font in Avalonia.Media.FontManager.Current.SystemFonts)
                {
                    ComboBoxItem Item = new ComboBoxItem()
                    {
                        Content = Font.Name,
                        Tag = Font.Name
                    };
                    FontFamilyComboBox.Items.Add(Item);

                    if (SettingsManager.CurrentSettings.ScriptEditorFontFamilyName == Font.Name)
                    {
                        FontItem = Item;
                    }
                }
                // If no font matched, FontItem is still null and nothing is selected; if several
                // matched, the last one wins.
                FontFamilyComboBox.SelectedItem = FontItem;
            }
            catch (Exception e)
            {
                // A failure while listing fonts is logged and keeps any items added so far, so the
                // page still loads.
                ErrorReporter.Log(e, true);
            }
        }

        /// <summary>
        /// Builds one colour row from the sample row's layout values and wires its swatch to a
        /// colour picker. Name and Property are captured by the local functions, so each row's
        /// handlers act only on their own property.
        /// </summary>
        private void AddHighlightingOption(HighlightProperty Property)
        {
            // The enum member name with one resource string replaced by another; the same text
            // also titles the picker.
            string Name = Property.ToString().Replace(App.Views2.Resources.str10, App.Views2.Resources.str11);
            void SetProperties(TextBlock NameParam, Rectangle ColorParam)
            {
                NameParam.Text = Name;
                ColorParam.Fill = ScriptSettingsView.CurrentScheme.GetBrush(Property);
            }
            TextBlock NewName = new TextBlock()
            {
                Height = SampleTextBlock.Height,
                Width = SampleTextBlock.Width,
                FontFamily = SampleTextBlock.FontFamily,
                FontSize = SampleTextBlock.FontSize,
                Margin = SampleTextBlock.Margin,
                VerticalAlignment = SampleTextBlock.VerticalAlignment
            };

            Rectangle ColorRectangle = new Rectangle()
            {
                Width = SampleSwatch.Width,
                Height = SampleSwatch.Height,
                Margin = SampleSwatch.Margin
            };

            Border NewBorder = new Border()
            {
                Width = SampleBorder.Width,
                Height = SampleBorder.Height,
                Background = SampleBorder.Background
            };

            StackPanel NewColor = new StackPanel()
            {
                Orientation = SampleRowPanel.Orientation,
                Margin = SampleRowPanel.Margin
            };

            ControlExtensions2.SetTooltipText(NewColor, ControlExtensions2.GetTooltipText(SampleRowPanel));

            NewColor.Children.Add(NewName);
            NewBorder.Child = ColorRectangle;
            NewColor.Children.Add(NewBorder);

            HighlightListPanel.Children.Add(NewColor);

            SetProperties(NewName, ColorRectangle);

            // Runs when the pointer is released over the swatch. The picker is seeded with the
            // current colour and the property's default.
            void OnPickerClickEventHandler(object s, RoutedEventArgs d)
            {
                ColorPickerDialog2 p = new ColorPickerDialog2(Name + App.Views2.Resources.str12, CurrentScheme.GetColor(Property), HighlightTheme.GetDefaultColor(Property));

                void OnDialogClosed(object sender, RoutedEventArgs e)
                {
                    LoadSettings();
                }

                // Cancelling reloads the whole page, which rebuilds CurrentScheme from settings
                // and so reverts the live edits made through ColorChanged.
                p.AddCancelled(OnDialogClosed);

                // Each change updates the shared scheme and the preview at once, before settings
                // are touched.
                p.AddColorChanged((sender, e) =>
                {
                    CurrentScheme.SetColor(Property, p.GetColor());
                    ResetPreview();
                });

                // Only on accept does the colour reach settings: the swatch is repainted,
                // CurrentScheme.CopyColors() is stored, and listeners are notified.
                p.AddAccepted((sender, e) =>
                {
                    ColorRectangle.Fill = new SolidColorBrush(p.GetColor(), 1);
                    SettingsManager.CurrentSettings.ScriptEditorHighlightingScheme = CurrentScheme.CopyColors();
                    SettingsChanged?.Invoke(null, null);
                });

                p.ShowWindow();
            }

            ColorRectangle.PointerReleased += OnPickerClickEventHandler;
        }

        public void ResetPreview()
        {
        }



        /// <summary>
        /// A null IsChecked counts as false. These four handlers write settings without raising
        /// SettingsChanged.
        /// </summary>
        private void SetOpenOnError(Object? sender, RoutedEventArgs e)
        {
            bool Toggle = OpenOnErrorCheckBox.IsChecked ?? false;
            SettingsManager.CurrentSettings.ScriptingOpenOnError = Toggle;
        }  

        private void SetAlwaysShowAutoCompleteMenu(Object? sender, RoutedEventArgs e)
        {
            bool Toggle = AutoCompleteCheckBox.IsChecked ?? false;
            SettingsManager.CurrentSettings.AlwaysShowAutoCompleteMenu = Toggle;
        }

        private void ToggleReadWebAccess(Object sender, RoutedEventArgs e)
        {
            bool Toggle = WebAccessCheckBox.IsChecked ?? false;
            SettingsManager.CurrentSettings.ScriptingAllowWebAccess = Toggle;
        }

        private void ToggleFileWebAccess(Object sender, RoutedEventArgs e)
        {
            bool Toggle = FileAccessCheckBox.IsChecked ?? false;
            SettingsManager.CurrentSettings.ScriptingAllowFileAccess = Toggle;
        }



        private void OnFontSelection(Object? sender, SelectionChangedEventArgs e)
        {
            if (IsPopulating)
            {
                return;
            }
            // The font name comes from the selected item's Tag, so this assumes an item is
            // selected.
            FontFamily Font = new Avalonia.Media.FontFamily((string)((FontFamilyComboBox.SelectedItem as ComboBoxItem)!).Tag);
            SettingsManager.CurrentSettings.ScriptEditorFontFamilyName = Font.Name;
            PreviewEditor.FontFamily = Font;
            SettingsChanged?.Invoke(null, null);
        }
        /// <summary>
        /// With no IsPopulating check, this also runs when LoadSettings selects the stored size. A
        /// stored 12.4 is then written back as 12 and SettingsChanged is raised.
        /// </summary>
        private void OnFontSizeSelection(Object? sender, SelectionChangedEventArgs e)
        {
            // The size is parsed from the item's Content text with float.Parse, which uses the
            // current culture.
            float FontSize = float.Parse(((FontSizeComboBox.SelectedItem as ComboBoxItem)!).Content!.ToString());
            SettingsManager.CurrentSettings.ScriptEditorFontSize = FontSize;
            SettingsChanged?.Invoke(null, null);
        }

        private void OnResetColorsButtonClick(Object? sender, RoutedEventArgs e)
        {
            // The Yes or No answer is delivered to OnResetColorsButtonConfirm.
            MessageBoxWindow.Create(App.Views2.Resources.str13, App.Views2.Resources.str14, new MessageBoxResult[] { MessageBoxResult.Yes, MessageBoxResult.No }, OnResetColorsButtonConfirm);
        }

        private void OnResetColorsButtonConfirm(MessageBoxResult Result)
        {
            if (Result == MessageBoxResult.Yes)
            {
                HighlightTheme NewColors = new HighlightTheme();
                // LoadSettings below rebuilds CurrentScheme from this stored value, so the stored
                // defaults decide what is shown, not NewColors.
                SettingsManager.CurrentSettings.ScriptEditorHighlightingScheme = HighlightTheme.CopyDefaultColors();
                CurrentScheme = NewColors;
                LoadSettings();
                SettingsChanged?.Invoke(null, null);
            }
        }

        private async void OnExportColorsButtonClick(Object? sender, RoutedEventArgs e)
        {
            try
            {
                // Puts the working scheme on the main window's clipboard as JSON and then confirms
                // with a message box. An exception thrown here shows the failure message instead.
                await MainWindow.Instance.Clipboard.SetTextAsync(CurrentScheme.ToJson());
                MessageBoxWindow.Create(App.Views2.Resources.str15, App.Views2.Resources.str16, new MessageBoxResult[] { MessageBoxResult.Ok }, null);
            }
            catch
            {
                MessageBoxWindow.Create(App.Views2.Resources.str17, App.Views2.Resources.str18, new MessageBoxResult[] { MessageBoxResult.Ok }, null);
            }
        }

        private async void OnImportColorsButtonClick(Object? sender, RoutedEventArgs e)
        {
            IClipboard Clipboard = MainWindow.Instance.Clipboard;
            // Reads the clipboard text; with no clipboard, Data is null and is still
            // passed to TryParse.
            string? Data = Clipboard == null ? null : await Clipboard.TryGetTextAsync();
            Console.WriteLine(Data);
            // Only a successfully parsed theme is stored. LoadSettings then rebuilds CurrentScheme
            // and the rows from settings. On failure settings stay unchanged and an error message
            // is shown.
            if (HighlightTheme.TryParse(Data, out HighlightTheme NewColors))
            {
                SettingsManager.CurrentSettings.ScriptEditorHighlightingScheme = NewColors.CopyColors();
                LoadSettings();
                SettingsChanged?.Invoke(null, null);
                MessageBoxWindow.Create(App.Views2.Resources.str19, App.Views2.Resources.str20, new MessageBoxResult[] { CyviTra.UI.Generic.MessageBoxResult.Ok }, null);
            }
            else
            {
                MessageBoxWindow.Create(App.Views2.Resources.str21, App.Views2.Resources.str22, new MessageBoxResult[] { CyviTra.UI.Generic.MessageBoxResult.Ok }, null);
            }
        }
    }
}
