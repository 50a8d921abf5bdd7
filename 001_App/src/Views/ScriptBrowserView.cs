/*
 * Lists modifiers in ItemsPanel: folders and folderless modifiers are merged and ordered by
 * ModifierRegistry panel index, each shown modifier gets a DragDropPanel before its UI binding,
 * and a trailing DragDropPanel(null) closes the list. The toolbar handlers create a folder or open
 * a ModifierBrowser, then call RebuildItems, which clears and redraws everything. Static Instance
 * and SelectedItem share the latest view and the last folderless modifier drawn.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using App.Model;
using App.Views;
using App.Views2;
using wa;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Threading;
using LicenseManager = App.Views.LicenseManager;

namespace Views
{
    public partial class ScriptBrowserView : UserControl
    {
        public static ScriptBrowserView Instance;
        public static object? SelectedItem;
        public ScriptBrowserView()
        {
            Instance = this;
            InitializeComponent();
            RunButton.IsVisible = false;
            RebuildItems();
        }
        private void AddFolder(object sender, RoutedEventArgs e)
        {
            ModifierFolder newPanel = new();
            // With SelectedItem at panel index 4 the new folder gets 5, so it sorts right after
            // it.
            newPanel.Settings.PanelIndex = ModifierRegistry.GetPanelIndex(SelectedItem) + 1;
            RebuildItems();
            newPanel.Schedule(0);
        }
        private void AddMessagePanel(object sender, RoutedEventArgs e)
        {
            // With ten or more modifiers and no licence, the HostView message is shown and nothing
            // is added; nine modifiers still allow one more.
            if (Modifier.All.Count >= 10 && !LicenseManager.IsLicensed())
            {
                new HostView().Show(ResourceKeys.JB());
                return;
            }
            new ModifierBrowser().ShowWindow();
            RebuildItems();
        }
        // パネルを再配置する。
        public void RebuildItems()
        {
            ItemsPanel.Children.Clear();
            List<object> parents = new(ModifierFolder.All);
            foreach (var message in Modifier.All)
            {
                if (message.GetFolder() == null)
                {
                    parents.Add(message);
                }
            }
            parents.Sort((d, e) => ModifierRegistry.GetPanelIndex(d).CompareTo(ModifierRegistry.GetPanelIndex(e)));
            foreach (var element in parents)
            {
                if (element.GetType() == typeof(ModifierFolder))
                {
                    ModifierFolder messagePanel = (ModifierFolder)element;
                    ItemsPanel.Children.Add(messagePanel.Binding);
                    // A folder's modifiers are drawn when it is expanded or when licence
                    // enforcement is off.
                    if (messagePanel.Settings.IsExpanded || !LicenseManager.EnforceLicense)
                    {
                        List<Modifier> childs = messagePanel.GetModifiers();
                        childs.Sort((d, e) => d.Settings().PanelIndex.CompareTo(e.Settings().PanelIndex));
                        foreach (var child in childs)
                        {
                            ItemsPanel.Children.Add(new DragDropPanel(child));
                            ItemsPanel.Children.Add(child.GetUiBinding());
                        }
                    }
                }
                else if (element is Modifier child && child.GetFolder() == null)
                {
                    ItemsPanel.Children.Add(new DragDropPanel(child));
                    ItemsPanel.Children.Add(child.GetUiBinding());
                    // Ends as the last folderless modifier in sorted order, which AddFolder uses
                    // as its anchor.
                    SelectedItem = child;
                }
            }
            ItemsPanel.Children.Add(new DragDropPanel(null));
        }
    }
}
