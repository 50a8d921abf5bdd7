/*
 * Builds a labelled dropdown row for a choice option: Create fills the box from the option list,
 * selects the saved or default value, and reports the selection as text both at once and on each
 * change.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyviTra.Scripting.ScriptParameters.Parameters;

namespace App.Views;

public partial class ComboBoxParameterView : UserControl {
   public ComboBoxParameterView() {
      InitializeComponent();
   }

   public static ComboBoxParameterView Create(ComboBoxParameter parameter, string? value, Action<string> onSelect, HorizontalAlignment align = HorizontalAlignment.Right) {
      string val = value ?? parameter.DefaultValue;
      
      ComboBoxParameterView ret = new ComboBoxParameterView();
      foreach(string option in parameter.Options) {
         ret.OptionsBox.Items.Add(new ComboBoxItem { Name = option, Tag = option, Content = option });
      }
      ret.LabelBlock.Text = "BoundUserControl" + parameter.Name;
      // Sets the width as a fraction of the grid width: a grid 200 wide with ComboBoxWidth 0.5
      // gives 100.
      ret.OptionsBox.Width = ret.ContainerGrid.Width * parameter.ComboBoxWidth;
      // A value that is not in the list falls back to the first option.
      ret.OptionsBox.SelectedIndex = parameter.Options.Contains(val) ? parameter.Options.IndexOf(val) : 0;
      // Reporting now stores any fallback choice before the user acts.
      onSelect((ret.OptionsBox.SelectedItem as ComboBoxItem)!.Tag!.ToString()!);
      ret.OptionsBox.SelectionChanged += (s, e) => onSelect((ret.OptionsBox.SelectedItem as ComboBoxItem)!.Tag!.ToString()!);
      ret.LabelBlock.HorizontalAlignment = align;
      ret.OptionsBox.HorizontalAlignment = align == HorizontalAlignment.Right ? HorizontalAlignment.Left : HorizontalAlignment.Right;
      return ret;
   }
}
