/*
 * Builds and keeps the scrolling list of translation and folder controls, and adds new entries to
 * it. AddPanelItem and AddPanelGroup place a new entry one slot after LastItem, or after a related
 * translation. They then rebuild the list through RefreshItems on the static Current instance and
 * queue a delayed scroll to the new control. RefreshItems sorts top-level folders and ungrouped
 * translations by panel index and puts a DropTargetControl before each handler control. It reuses
 * the panel's existing children in place. The static adders dereference Current, so a view must be
 * constructed before they are called.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using App.Model;
using App.Views;
using App.Views2;
using CyviTra.Common.Language;
using static CyviTra.Common.Config;
using static CyviTra.Common.Language.Language;

namespace Views;

public partial class ItemListView : UserControl
{
    /// <summary>
    /// Set by the most recent constructor; the static add methods and the scroll helper dereference
    /// it with the null-forgiving operator.
    /// </summary>
    public static ItemListView? Current;
    /// <summary>
    /// The last ungrouped translation placed by RefreshItems; new items without a related
    /// translation are indexed one past it.
    /// </summary>
    public static object? LastItem;
    public ItemListView()
    {
        InitializeComponent();

        Current = this;

        // With licence enforcement the action button and mode view are shown and the status button
        // is hidden; without it, the reverse.
        ActionButton.IsVisible = LicenseManager.EnforceLicense;
        ModeView.IsVisible = LicenseManager.EnforceLicense;
        StatusButton.IsVisible = !LicenseManager.EnforceLicense;
    }

    private void OnClickProfile(object? sender, RoutedEventArgs e)
    {
        AddPanelItem();
    }

    private void OnClickProfilePlus(object? sender, RoutedEventArgs e)
    {
        // Skipped when AddPanelItem returns null because the translation limit blocks creation;
        // otherwise the new rule starts the tutorial at its first step.
        Translation? column = AddPanelItem();

        if (column != null)
        {
            column.Settings.TutorialStep = 1;
            BindingHelper.Tutorial(column);
        }
    }

    private void OnClickUpgradeToPlus(object? sender, RoutedEventArgs e)
    {
        // A licensed user never gets the upgrade window.
        if (LicenseManager.IsLicensed())
            return;

        new HostView().Show(PlusLink);
    }

    private void OnClickDisable(object? sender, RoutedEventArgs e)
    {

    }

    private void OnClickAdd(object? sender, RoutedEventArgs e)
    {

    }
    
    private void OnClickUpgradeToNew(object? sender, RoutedEventArgs e)
    {

    }

    private void OnClickProActivation(object? sender, RoutedEventArgs e)
    {

    }

    private void OpenPlusInformation(TranslationProfile? related)
    {

    }

    public void Reset()
    {

    }

    public static Translation? AddPanelItem(Translation? related = null)
    {
        // Example: with DefaultLimit 5 and five translations already present, an unlicensed user
        // gets the limit window and nothing is created.
        if (Translation.All.Count >= Translation.DefaultLimit && !LicenseManager.IsLicensed())
        {
            new HostView().Show(ProfileLimitLink);

            return null;
        }

        int id = PanelManager.NextTrackId();

        Translation column;

        if (related == null)
        {
            column = new(id);
            column.Settings.PanelIndex = PanelManager.GetPanelIndex(LastItem) + 1;
        } else
        {
            column = new(id, related);
            // The new translation is moved to the slot directly after the related one, e.g.
            // related index 4 gives index 5. The copy took the related one's index along with its
            // settings; it starts ahead of every entry instead, as a dropped entry does
            // (PanelManager.SetFolder), so the move leaves no two entries on one index.
            column.Settings.PanelIndex = int.MinValue;
            PanelManager.MovePanel(column, (related.Settings.PanelIndex + 1));
        }

        column.Settings.Profile = TranslationProfile.ActiveProfileName;

        // The entry's editor is created before the refresh and scroll request, and the entry is
        // scheduled with 0 afterwards.
        column.CreateEditor();

        Current!.RefreshItems();

        ScrollItemIntoView(column.InputHandler);

        column.Schedule(0);

        MainWindow.DiagnosticsCollector.AddEvent(new MetricEntry(EventType.ProfileAdded, 1, true, true, false));

        return column;
    }

    public static Folder AddPanelGroup(string name)
    {
        Folder group = new(PanelManager.NextFolderId())
        {
            Config =
            {
                PanelIndex = PanelManager.GetPanelIndex(LastItem) + 1,
                Name = name,
                Profile = TranslationProfile.ActiveProfileName
            }
        };

        group.CreateHeader();

        Current!.RefreshItems();
        ScrollItemIntoView(group.bindings);

        group.Schedule(0);

        return group;
    }

    /// <summary>
    /// The scroll runs on a background task after a short delay, then marshals back to the UI
    /// thread, so the panel can lay out the new control before its height is read.
    /// </summary>
    public static void ScrollItemIntoView(Control? element)
    {
        ScrollToItemHelper sequence = new()
        {
            TargetControl = element
        };

        Task.Factory.StartNew(sequence.RunAsync);
    }

    private sealed class ScrollToItemHelper
    {
        public Control? TargetControl = null;
        public Action? ScrollAction;

        public async Task RunAsync()
        {
            await Task.Delay(15);

            // The delegate is created on the first run and cached in ScrollAction.
            Dispatcher.UIThread.Invoke(ScrollAction ??= this.ScrollToTarget);
        }

        public void ScrollToTarget()
        {
            // Returns early when the target is null or not shown, e.g. a translation inside a
            // collapsed folder.
            if (!Current!.ItemsPanel.Children.Contains(this.TargetControl))
                return;

            double target = -1;

            double height = 0.0;

            // The offset is the summed height of all children above the target. For example, with
            // heights 20, 100 and 20 before it, the target scrolls to 140.
            foreach (Control child in Current!.ItemsPanel.Children)
            {
                if (TargetControl == child)
                {
                    target = height;
                    break;
                }

                height += child.Bounds.Height;
            }

            if (target == -1)
                return;

            Current!.ItemScroller.Offset = new Vector(0.0, target);
        }
    }

    public void RefreshItems()
    {
        List<Control> controls = [];

        // Folders first, then only translations that belong to no folder; grouped ones are reached
        // through their folder.
        List<object> list = new(Folder.Instances);

        foreach (Translation column in Translation.All)
        {
            if (column.Folder == null)
                list.Add(column);
        }

        list.Sort(static (a, b) => PanelManager.GetPanelIndex(a).CompareTo(PanelManager.GetPanelIndex(b)));

        foreach (object column in list)
        {
            // Exact type comparison, so subclasses of Folder or Translation match neither branch
            // and are skipped.
            if (column.GetType() == typeof(Folder))
            {
                Folder group = (Folder)column;

                controls.Add(group.bindings);

                // Folder children are listed only when the folder is expanded, or always when the
                // licence is not enforced.
                if (group.Config.IsExpanded || !LicenseManager.EnforceLicense)
                {
                    List<Translation> children = group.GetTracks();
                    children.Sort(static (a, b) => a.Settings.PanelIndex.CompareTo(b.Settings.PanelIndex));

                    foreach (Translation child in children)
                    {
                        DropTargetControl message = new(child);

                        controls.Add(message);

                        controls.Add(child.InputHandler);
                    }
                }
            } else if (column.GetType() == typeof(Translation))
            {
                Translation profile = (Translation)column;

                if (profile.Folder == null)
                {
                    DropTargetControl message = new(profile);
                    controls.Add(message);

                    controls.Add(profile.InputHandler);
                    // After the loop this holds the ungrouped translation with the highest panel
                    // index; folder children never set it.
                    LastItem = profile;
                }
            }
        }

        // Add a spacer so that the last block is visible if necessary.

        if (controls.Any<Control>())
        {
            // The trailing drop target is bound to null and is only added when the list has
            // entries.
            controls.Add(new DropTargetControl(null));
        }

        // Using "Children.Add" causes a complete layout update.
        // So we resort to this unless updating.

        int targetCount = controls.Count;
        // Reconciles the panel with the target list: truncate extras, then at each slot move an
        // existing control, replace it, or append. For example, panel [A,B,C,D] and target [B,A]
        // drops C and D, then moves B to slot 0.
        int actualCount = this.ItemsPanel.Children.Count;

        if (actualCount > targetCount)
        {
            this.ItemsPanel.Children.RemoveRange(targetCount, actualCount - targetCount); // Remove extra block(s)
        }

        for (int j = 0; j < targetCount; j++)
        {
            Control child = controls[j];

            if (j < actualCount) // Insert control in list
            {
                if(this.ItemsPanel.Children.Contains(child)) // Move
                {
                    this.ItemsPanel.Children.Move(this.ItemsPanel.Children.IndexOf(child), j);
                } else
                { // Replace

                    this.ItemsPanel.Children[j] = controls[j];
                }
            } else // Append control to list
            {
                this.ItemsPanel.Children.Add(controls[j]);
            }
        }

        // Show start information
        this.EmptyMessagePanel.IsVisible = (this.ItemsPanel.Children.Count == 0);

        // Shows the translation count against DefaultLimit, e.g. 3 of 5.
        this.StatusButton.Content = $"{Profile}{Translation.All.Count}{Of}{Translation.DefaultLimit}{PerMonth}";
    }
}
