/*
 * Builds a release-notes dialog from a VersionData. The constructor picks either the beta or the
 * full note arrays and fills five list panels through Set, then shows each section only if its
 * panel got rows. A FloatingWindow created at construction hosts the control; ShowCentered
 * displays it and HandleClose closes it. Each section button in the markup names its list panel in
 * Tag, and ToggleVisibility uses that name to collapse or expand the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Themes.Fluent;
using App.Model;
using App.Views;
using App.Views2;
using CyviTra.Debug;
using CyviTra.Servers.Common;

namespace Views;

public partial class AnnouncementView : UserControl
{
    /// <summary>
    /// Created once in the constructor around this control, and every display and close goes
    /// through it.
    /// </summary>
    private FloatingWindow customWindow;
    /// <summary>
    /// Shared by all instances: notice and free bullets use pinkPatch, and pro bullets use
    /// pinkPulse.
    /// </summary>
    private static Avalonia.Media.Brush pinkPatch = ControlExtensions2.GetBrushResource("#CCCCCC");
    private static Avalonia.Media.Brush pinkPulse = ControlExtensions2.GetBrushResource(ColorVariables.Pulse);


    public AnnouncementView(VersionData data, bool forceAll = false)
    {
        InitializeComponent();
        
        customWindow = new FloatingWindow(this, App.Localizer.Windows(), true, true);
        
        #region Set text
        
        ClientBuildType type = AppInfo.BuildInfo.GetBuildType();

        BuildInfoText.Text = $"{App.Localizer.ACVel()}{AppInfo.BuildInfo.Build}";
        BuildTypeText.Text = type.ToString();
        CopyrightText.Text = $"{App.Localizer.Window_About_Copyright()}{DateTime.Now.Year}{App.Localizer.Window_About_Copyright2()}";

        // Only a non-Alpha build without forceAll shows the Beta arrays; forceAll or an Alpha
        // build shows the full arrays.
        if (!forceAll && AppInfo.BuildInfo.GetBuildType() != ClientBuildType.Alpha)
        {
            Set(data.BetaFreeFixed, FreeFixedList, FreeFixedTitle, pinkPatch);
            Set(data.BetaFreeNew, FreeNewList, FreeNewTitle, pinkPatch);
            Set(data.BetaProFixed, ProFixedList, ProFixedTitle, pinkPulse);
            Set(data.BetaProNew, ProNewList, ProNewTitle, pinkPulse);
            // Copied to a new list so the intro line can be inserted without changing
            // data.BetaNotice.
            List<string> notes = data.BetaNotice.ToList();
            if (type == ClientBuildType.Release || type == ClientBuildType.Debug)
            {
                notes.Insert(0, App.Localizer.Window_About_VersionInfoIntro());
            }
            Set(notes.ToArray(), NoticeList, NoticeTitle, pinkPatch);

        }
        else
        {
            Set(data.FreeFixed, FreeFixedList, FreeFixedTitle, pinkPatch);
            Set(data.FreeNew, FreeNewList, FreeNewTitle, pinkPatch);
            Set(data.ProFixed, ProFixedList, ProFixedTitle, pinkPulse);
            Set(data.ProNew, ProNewList, ProNewTitle, pinkPulse);
            Set(data.Notice, NoticeList, NoticeTitle, pinkPatch);
        }
        #endregion

        #region Set visible
        // Must run after every Set, because visibility is read from the row counts; an empty array
        // leaves its section hidden.
        NoticeSection.IsVisible = NoticeList.Children.Count > 0;
        FreeNewSection.IsVisible = FreeNewList.Children.Count > 0;
        FreeFixedSection.IsVisible = FreeFixedList.Children.Count > 0;
        // The Free heading hides only when both free sections are empty. ProSection, which also
        // holds the upgrade button, follows the same rule.
        FreeHeader.IsVisible = FreeNewSection.IsVisible || FreeFixedSection.IsVisible;
        
        ProNewSection.IsVisible = ProNewList.Children.Count > 0;
        ProFixedSection.IsVisible = ProFixedList.Children.Count > 0;
        ProSection.IsVisible = ProNewSection.IsVisible || ProFixedSection.IsVisible;
        #endregion
        
    }

    /// <summary>
    /// Appends rows without clearing root, so each list is filled once. The count label is set even
    /// when there are zero items.
    /// </summary>
    private void Set(string[] notes, StackPanel root, TextBlock amount, Avalonia.Media.Brush color)
    {
        int size = notes.Length;
        amount.Text = $"{App.Localizer.Window_About_Count()}{size}{App.Localizer.Window_About_Count2()}";

        int i = 0;
        
        #region Info
        foreach (var info in notes)
        {
            Grid g = new()
            {
                ColumnDefinitions = new("Auto, *")
            };

            g.Children.Add(new TextBlock()
            {
                Text = "    •",
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
                Margin = new(0, 0, 5, 0),
                Foreground = color
            });
            
            g.Children.Add(new TextBlock()
            {
                Text = info,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap
            });

            // Puts the text in the star column so it wraps beside the bullet in the Auto column.
            Grid.SetColumn(g.Children[1], 1);
            
            root.Children.Add(g);
            // Separators go only between rows: three notes give grid, separator, grid, separator,
            // grid.
            if (i < size - 1)
                root.Children.Add(new Separator());
            i++;
        }
        #endregion
    }

    public AnnouncementView ShowCentered()
    {
        customWindow.PositionWindow(FloatingWindow.WindowPosition.AbsoluteCenter);
        customWindow.Display();
        // Returns this so a caller can create and show the dialog in one expression.
        return this;
    }
    
    private void ToggleVisibility(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button b)
            return;
        
        // Tag holds the x:Name of a list panel from the markup; if no control has that name,
        // nothing changes.
        var targetName = b.Tag as string;
        var target = this.FindControl<Control>(targetName);
        if (target == null)
            return;
            
        target.IsVisible = !target.IsVisible;
        // The label follows the new state: Minimise while the panel is shown, the open text while
        // it is hidden.
        b.Content = target.IsVisible ? App.Localizer.Window_About_Minimise() : App.Localizer.Debug_Open();
    }

    private void HandleClose(object? d, RoutedEventArgs e) => customWindow.Close();
    
    private void OpenUpgrade(object? d, RoutedEventArgs e)
    {
        // When DeviceMonitor is enabled the licence view opens; otherwise the activation window
        // opens.
        if (DeviceMonitor.IsEnabled())
        {
            new LicenseView().Show(null);
            return;
        }
        new LicenseActivationWindow().ShowWindow(null);
    }
}
