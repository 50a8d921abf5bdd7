/*
 * Builds a labelled toggle row for a check-box option: Create shows the saved value, or the
 * default when none is given, and hands back every later toggle as text.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using CyviTra.Scripting.ScriptParameters.Parameters;

namespace App.Views;

public partial class CheckBoxParameterView : UserControl {
   public CheckBoxParameterView() {
      InitializeComponent();
   }

   public static CheckBoxParameterView Create(CheckBoxParameter parameter, string? value, Action<string> onSelect, HorizontalAlignment align = HorizontalAlignment.Right) {
      string val = value ?? parameter.DefaultValue;
      
      CheckBoxParameterView ret = new CheckBoxParameterView();
      ret.LabelBlock.Text = "BoundUserControl" + parameter.Name;
      // Text that bool.TryParse rejects, such as "yes", leaves the box unchecked.
      ret.ToggleBox.IsChecked = bool.TryParse(val, out bool result) ? result : false;
      // Reports "True" or "False"; a null (indeterminate) state counts as false.
      ret.ToggleBox.IsCheckedChanged += (s, e) => onSelect(ret.ToggleBox.IsChecked.GetValueOrDefault().ToString());
      ret.LabelBlock.HorizontalAlignment = align;
      ret.ToggleBox.HorizontalAlignment = align == HorizontalAlignment.Right ? HorizontalAlignment.Left : HorizontalAlignment.Right;
      return ret;
   }
}
