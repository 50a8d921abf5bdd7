/*
 * Code-behind for a folder row that copies a ModifierFolder's settings into the controls named in
 * its XAML: the name text, the active checkbox, and the colour of the swatch and two divider
 * lines. Set ViewModel and initialise the controls before calling RefreshDetails, ApplyFolderColor
 * or CreateTooltip, because each one reads ViewModel.Settings. The collapse button reads the
 * stored expanded flag and asks SetExpanded for the opposite state.
 */
using Avalonia.Controls;
using App.Model;
using App.Views;
using System;
using Avalonia.Media;
using Avalonia.Interactivity;
using Avalonia.Input;
using System.ComponentModel;

namespace App.Views2
{
    public partial class FolderRowView : UserControl
    {
        public ModifierFolder ViewModel;
        public FolderRowView()
        {
            // The parameterless constructor works only in the designer; at run time it always
            // throws.
            if(!Design.IsDesignMode)
            {
                throw new InvalidOperationException("请使用带参构造函数");
            }
            // Gives the designer preview a default folder so that ViewModel is not null.
            ViewModel = new ModifierFolder();
            InitializeComponent();
        }

        public FolderRowView(ModifierFolder e)
        {
            ViewModel = e;
            InitializeComponent();
            RefreshDetails();
            ApplyFolderColor();
            CreateTooltip();
        }

        public void RefreshDetails()
        {
            NameText.Text = ViewModel.Settings.Name;
            ActiveCheckBox.IsChecked = ViewModel.Settings.IsActive;
        }

        /// <summary>
        /// An explicit colour wins, then the saved FolderColor, then the theme accent; for example,
        /// calling it with no argument and a null FolderColor paints everything in accent brushes.
        /// </summary>
        public void ApplyFolderColor(Color? ce = null)
        {
            if (ce == null)
                ce = ViewModel.Settings.FolderColor;
            if (ce != null)
            {
                // One fully opaque brush is shared by all three shapes.
                SolidColorBrush brush = new(ce.Value,1);
                ColorSwatch.Fill = brush;
                MidLine.Stroke = brush;
                BottomLine.Stroke = brush;
            } else
            {
                // The swatch uses the base accent and the lines use the L1 accent, matching their
                // XAML defaults; TopLine and the hover lines are never repainted.
                ColorSwatch.Fill = (IBrush)ControlExtensions2.GetBrushResource("System.Accent");
                MidLine.Stroke = (IBrush)ControlExtensions2.GetBrushResource("System.Accent.L1");
                BottomLine.Stroke = (IBrush)ControlExtensions2.GetBrushResource("System.Accent.L1");
            }
        }

        public void SetActive(bool active)
        {
        }

        private void TimelineEventTitle_Drop(object? sender, DragEventArgs e)
        {
            
        }

        public void SetExpanded(bool y)
        {
        }


        private void TimelineEventCollapse_Click(object? sender, RoutedEventArgs e)
        {
            SetExpanded(!ViewModel.Settings.IsExpanded);
        }

        private void TimelineEventVisible_Click(object? sender, RoutedEventArgs e)
        {
        }

        private void TimelineEventDelay_Click(object? sender, RoutedEventArgs e)
        {
        }

        private void TimelineEventContainer_PointerEntered(object? sender, PointerEventArgs e)
        {
        }

        private void TimelineEventContainer_PointerExited(object? sender, PointerEventArgs e)
        {
        }

        private void ColorSwatch_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
        }

        private void TimelineEventTitle_DragEnter(object? sender, DragEventArgs e)
        {
        }

        private void TimelineEventTitle_DragLeave(object? sender, DragEventArgs e)
        {
        }

        private void TimelineEventTitle_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
        }

        private void CreateTooltip()
        {
            // For name "Pads" and description "Drums", the tooltip reads "Pads", a blank line,
            // "Drums", a blank line, then the drag hint; a blank or whitespace-only description
            // inserts a fixed key string instead.
            ControlExtensions2.SetTooltipText(NameText, ViewModel.Settings.Name + Environment.NewLine + 
                Environment.NewLine + (string.IsNullOrWhiteSpace(ViewModel.Settings.Description) ? "TimelineEvent.Tooltip.NoDescription" : ViewModel.Settings.Description) + Environment.NewLine + Environment.NewLine + 
                ControlExtensions2.FindThemeResourceString("MouseControl.TimelineEvent.DragTooltip"));
        }

    }
}
