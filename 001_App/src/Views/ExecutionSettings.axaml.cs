using System;
using System.IO;
using System.Numerics;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CyviTra;
using CyviTra.Common;
using Melanchall.DryWetMidi.MusicTheory;
using NAudio.CoreAudioApi;
using Avalonia.Controls.Documents;
using Avalonia.Platform.Storage;
using Avalonia.Interactivity;
using Newtonsoft.Json.Linq;
using App.Model;
using App.Views;
using App.Views2;
using Path = System.IO.Path;
using File = System.IO.File;

namespace Views
{
  public class HoldExecutionEditor : UserControl
  {
    private Translation translation;
    private bool isLoading;

    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal Grid HoldPanel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal TextBlock HoldDurationLabel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal ComboBox ReleaseModeBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal Grid DurationPanel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal NumericSpinner DurationBox;

    public HoldExecutionEditor()
    {
      this.translation = new Translation();
      this.InitializeComponent();
      if (!Avalonia.Controls.Design.IsDesignMode)
      {
        throw new InvalidOperationException(
            wa.ResourceKeys.eu());
      }
    }

    public HoldExecutionEditor(Translation translation)
    {
      this.translation = translation;
      this.InitializeComponent();
      this.LoadSettings();
    }

    private void LoadSettings()
    {
      this.isLoading = true;
      this.ReleaseModeBox.SelectedItem = ControlExtensions2.FindComboBoxItem(
          this.ReleaseModeBox,
          this.translation.Settings
              .ExecutionHoldReleaseMode
              .ToString(), true);
      this.DurationBox.SetValue(this.translation.Settings.ExecutionHoldDuration);
      this.UpdateVisibility();
      this.isLoading = false;
    }

    private void A(object? sender,
        SelectionChangedEventArgs e)
    {
      if (this.isLoading)
      {
        return;
      }

      this.translation.Settings.ExecutionHoldReleaseMode =
          Enum.Parse<
              TranslationExecutionHoldReleaseMode
          >(
              ((this.ReleaseModeBox.SelectedItem as
                      ComboBoxItem)!)
              .Tag!.ToString()!, true);
      this.OnSettingChanged();
    }

    private void A(object? sender,
        Avalonia.Interactivity.RoutedEventArgs e)
    {
      if (this.isLoading)
      {
        return;
      }

      this.translation.Settings.ExecutionHoldDuration =
          this.DurationBox.GetValue()!.Value;
      this.OnSettingChanged();
    }

    private void OnSettingChanged()
    {
      this.NotifyChanged();
      this.UpdateVisibility();
    }

    private void NotifyChanged()
    {
      if (this.isLoading)
      {
        return;
      }

      this.translation.InputHandler.a();
    }

    public void UpdateVisibility()
    {
      // Each panel is set once at the end, so a panel that stays shown keeps the focus of the
      // box being typed in.
      bool hold = false;
      bool duration = false;

      switch (this.translation.Settings.ExecutionType)
      {
        case TranslationExecutionType.KEY:
          if (this.translation.Settings.KeyType ==
              KeyAction.HOLD)
          {
            hold = true;

            if (this.translation.Settings
                    .ExecutionHoldReleaseMode ==
                TranslationExecutionHoldReleaseMode
                  .DURATION)
            {
              duration = true;
            }
          }

          break;
        case TranslationExecutionType
              .CLICK:
          if (this.translation.Settings.ClickAction ==
              ClickAction.HOLD)
          {
            hold = true;

            if (this.translation.Settings
                    .ExecutionHoldReleaseMode ==
                TranslationExecutionHoldReleaseMode
                  .DURATION)
            {
              duration = true;
            }
          }

          break;
        case TranslationExecutionType
              .MIDI:
          if (this.translation.Settings
                  .ExecutionMIDIType ==
              TranslationMidiEventType.NOTE &&
              this.translation.Settings
                  .ExecutionHoldModeEnabled)
          {
            hold = true;

            if (this.translation.Settings
                    .ExecutionHoldReleaseMode ==
                TranslationExecutionHoldReleaseMode
                  .DURATION)
            {
              duration = true;
            }
          }

          break;
        case TranslationExecutionType.SCRIPT:
          break;
      }

      this.HoldPanel.IsVisible = hold;
      this.DurationPanel.IsVisible = duration;
    }

    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
      if (loadXaml)
      {
        Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
      }
      var nameScope = this.FindNameScope();
      this.HoldPanel = nameScope?.Find<Grid>(wa.ResourceKeys.HN()) as Grid;
      this.HoldDurationLabel = nameScope?.Find<TextBlock>(wa.ResourceKeys.Hn()) as TextBlock;
      this.ReleaseModeBox = nameScope?.Find<ComboBox>(wa.ResourceKeys.HO()) as ComboBox;
      // Attached here, as markup cannot tell the two handlers named A apart and binds the other.
      this.ReleaseModeBox.SelectionChanged += this.A;
      this.DurationPanel = nameScope?.Find<Grid>(wa.ResourceKeys.Ho()) as Grid;
      this.DurationBox = nameScope?.Find<NumericSpinner>(wa.ResourceKeys.HP()) as NumericSpinner;
    }
  }
}
