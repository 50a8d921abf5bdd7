using System;
using System.IO;
using System.Numerics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CyviTra;
using CyviTra.Common;
using Melanchall.DryWetMidi.MusicTheory;
using NAudio.CoreAudioApi;
using App.Model;
using App.Views;
using App.Views2;
using Path = System.IO.Path;
using File = System.IO.File;

namespace Views
{
  public class InputKeysEditor : UserControl
  {
    private Translation translation;
    private bool isLoading;

    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal Grid InputKeysPanel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal ComboBox InputTypeBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal Grid KeyTypePanel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal KeyBindingEditor InputKeysBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal Grid ExactMatchPanel;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal CheckBox ExactMatchCheckBox;

    public InputKeysEditor()
    {
      translation = new Translation();
      this.InitializeComponent();
      if (!Avalonia.Controls.Design.IsDesignMode)
      {
        throw new InvalidOperationException(
            wa.ResourceKeys.eu());
      }
    }

    public InputKeysEditor(Translation translation)
    {
      this.translation = translation;
      this.InitializeComponent();
      this.LoadSettings();
    }

    public void LoadSettings()
    {
      this.isLoading = true;

      this.InputKeysBox.A(this.translation.Settings.InputKeys);
      this.InputTypeBox.SelectedItem = ControlExtensions2.FindComboBoxItem(
          InputTypeBox,
          this.translation.Settings
              .InputKeyType.ToString(), true);

      this.ExactMatchCheckBox.IsChecked =
          this.translation.Settings.InputKeysExactMatch;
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

      this.translation.Settings.InputKeyType =
          Enum.Parse<KeyAction>(
              ((this.InputTypeBox.SelectedItem as
                      ComboBoxItem)!)
              .Tag!.ToString()!, true);
      this.NotifyChanged();
      this.UpdateVisibility();
    }

    private void A(object? sender,
        RoutedEventArgs e)
    {
      if (this.isLoading)
      {
        return;
      }

      this.translation.Settings.InputKeys =
          this.InputKeysBox.A();
      this.NotifyChanged();
      this.UpdateVisibility();
    }

    private void a(object? sender,
        RoutedEventArgs e)
    {
      if (this.isLoading)
      {
        return;
      }

      this.translation.Settings.InputKeysExactMatch =
          this.ExactMatchCheckBox.IsChecked ?? false;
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
      this.InputKeysPanel = nameScope?.Find<Grid>(wa.ResourceKeys.HV()) as Grid;
      this.InputTypeBox = nameScope?.Find<ComboBox>(wa.ResourceKeys.Hv()) as ComboBox;
      // Attached here, as markup cannot tell the two handlers named A apart and binds the other.
      this.InputTypeBox.SelectionChanged += this.A;
      this.KeyTypePanel = nameScope?.Find<Grid>(wa.ResourceKeys.HW()) as Grid;
      this.InputKeysBox = nameScope?.Find<KeyBindingEditor>(wa.ResourceKeys.Hw()) as KeyBindingEditor;
      this.ExactMatchPanel = nameScope?.Find<Grid>(wa.ResourceKeys.HX()) as Grid;
      this.ExactMatchCheckBox = nameScope?.Find<CheckBox>(wa.ResourceKeys.Hx()) as CheckBox;
    }
  }
}
