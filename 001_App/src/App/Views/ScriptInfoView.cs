/*
 * Shows a shared script's title and author in its own topmost floating window, which the
 * constructor creates, displays and centers. Install closes that window and asks for confirmation;
 * only if the user approves does it save the script and open a hub on its installed tab with the
 * script selected. Cancel just closes the window.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CyviTra.Servers.Common.ScriptHub;
using String = wa.ResourceKeys;

namespace App.Views;

public partial class ScriptInfoView : UserControl
{
    private Views2.FloatingWindow ScriptWindow;
    private ScriptHubScriptData Data;

    public ScriptInfoView(ScriptHubScriptData data)
    {
        Data = data;
        InitializeComponent();
        titleText.Text = $"{String.eK()}{data.Title}{String.eK()}";
        authorText.Text = $"{String.eK()}{data.Author}{String.eK()}";
        ScriptWindow = new Views2.FloatingWindow(this, $"{String.ek()}{data.Title}{String.eL()}", true, true) { Topmost = true };
        ScriptWindow.Display();
        ScriptWindow.PositionWindow(Views2.FloatingWindow.WindowPosition.Center);
    }

    // Button Event
    private async void BT_Download(object sender, RoutedEventArgs e)
    {
        // The dialog closes first, so it is gone even when confirmation is declined.
        ScriptWindow.Close();

        if (await Views2.ScriptHub2.ConfirmScriptUse(Data))
        {
            Views2.ScriptHub2.SaveScript(Data);

            var hubDetail = new ScriptHubView(null);
            hubDetail.Show();

            hubDetail.SelectTab(ScriptHubView.HubTab.Installed);

            // Selecting the script waits until the hub's host window has loaded, then 10 ms more.
            hubDetail.HostWindow.Loaded += delegate(object? o, RoutedEventArgs args) {
                ControlExtensions2.RunAfterDelay(10, () => {
                    hubDetail.ApplyOptions(new global::Views.ScriptSource(Data));
                });
            };
        }
    }

    private void BT_Cancel(object sender, RoutedEventArgs e)
    {
        ScriptWindow.Close();
    }
}
