using System;
using System.IO;
using System.Numerics;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CyviTra;
using CyviTra.Common;
using Melanchall.DryWetMidi.MusicTheory;
using App.Model;
using App.Views;
using App.Views2;
using Path = System.IO.Path;

namespace Views
{
  public class ProcessConditionEditor : UserControl
  {
    private Translation translation;
    private bool isLoading;

    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal TextBox OnlyWhenRunningBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal TextBox OnlyWhenFocussingBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal TextBox NotWhenRunningBox;
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    internal NumericSpinner CooldownBox;

    public ProcessConditionEditor()
    {
      this.translation = new Translation();
      this.InitializeComponent();
      if (!Avalonia.Controls.Design.IsDesignMode)
      {
        throw new InvalidOperationException(
            wa.ResourceKeys.eu());
      }
    }

    public ProcessConditionEditor(Translation translation)
    {
      this.translation = translation;
      this.InitializeComponent();
      this.LoadSettings();
    }

    private void LoadSettings()
    {
      this.isLoading = true;
      this.OnlyWhenRunningBox.Text = global::A.NameNormalizer.A(this.translation.Settings.OnlyWhenRunningProcesses,
          wa.ResourceKeys.fK());
      this.OnlyWhenFocussingBox.Text = global::A.NameNormalizer.A(this.translation.Settings.OnlyWhenFocussingProcesses,
          wa.ResourceKeys.fK());
      this.NotWhenRunningBox.Text = global::A.NameNormalizer.A(this.translation.Settings.NotWhenRunningProcesses,
          wa.ResourceKeys.fK());
      this.CooldownBox.SetValue(this.translation.Settings.Cooldown);
      this.UpdateVisibility();
      this.isLoading = false;
    }

    private void A(object? sender,
        TextChangedEventArgs e)
    {
      if (this.isLoading)
      {
        return;
      }

      this.translation.Settings.OnlyWhenRunningProcesses =
          global::A.NameNormalizer.A(this.OnlyWhenRunningBox.Text,
              ',');
      ControlExtensions2.SetTooltipText(this.OnlyWhenRunningBox,
          this.OnlyWhenRunningBox.Text + wa.ResourceKeys.Bb() +
          ControlExtensions2.FindThemeResourceString(wa.ResourceKeys.HG()));
    }

    private void a(object? sender,
        TextChangedEventArgs e)
    {
      if (this.isLoading)
      {
        return;
      }

      this.translation.Settings.OnlyWhenFocussingProcesses =
          global::A.NameNormalizer.A(this.OnlyWhenFocussingBox.Text, ',');
      ControlExtensions2.SetTooltipText(this.OnlyWhenFocussingBox,
          this.OnlyWhenFocussingBox.Text + wa.ResourceKeys.Bb() +
          ControlExtensions2.FindThemeResourceString(wa.ResourceKeys.Hg()));
    }

    private void B(object? sender,
        TextChangedEventArgs e)
    {
      if (this.isLoading)
      {
        return;
      }

      this.translation.Settings.NotWhenRunningProcesses =
          global::A.NameNormalizer.A(this.NotWhenRunningBox.Text,
              ',');
      ControlExtensions2.SetTooltipText(this.NotWhenRunningBox,
          this.NotWhenRunningBox.Text + wa.ResourceKeys.Bb() +
          ControlExtensions2.FindThemeResourceString(wa.ResourceKeys.HH()));
    }

    private void A(object? sender,
        Avalonia.Interactivity.RoutedEventArgs e)
    {
      if (this.isLoading)
      {
        return;
      }

      this.translation.Settings.Cooldown =
          this.CooldownBox.GetValue()!.Value;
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
      this.OnlyWhenRunningBox = nameScope?.Find<TextBox>(wa.ResourceKeys.Hh()) as TextBox;
      // Attached here, as markup cannot tell the two handlers named A apart and binds the other.
      this.OnlyWhenRunningBox.TextChanged += this.A;
      this.OnlyWhenFocussingBox = nameScope?.Find<TextBox>(wa.ResourceKeys.HI()) as TextBox;
      this.NotWhenRunningBox = nameScope?.Find<TextBox>(wa.ResourceKeys.Hi()) as TextBox;
      this.CooldownBox = nameScope?.Find<NumericSpinner>(wa.ResourceKeys.HJ()) as NumericSpinner;
    }
  }
}
