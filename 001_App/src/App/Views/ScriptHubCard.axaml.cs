/*
 * Fills a catalogue card from one script's data in the constructor. If the script's ID is in
 * ScriptHub2.ScriptsById, a background task fetches the hub copy and returns to the UI thread,
 * where a newer hub version swaps the installed badge for the update badge.
 */
#pragma warning disable

using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Views;
using CyviTra.Servers.Common.ScriptHub;
using System.Threading.Tasks;
using App.Views2;

namespace App.Views;

public partial class ScriptHubItemView : UserControl
{
    public readonly ScriptHubScriptData Script;
    private ScriptHubScriptData? hubScript;

    public ScriptHubItemView(ScriptSource info)
    {
        Script = info.ScriptData;
        var isInstalled = ScriptHub2.ScriptsById.ContainsKey(Script.ID);

        // Must run before the named controls below are used, because it assigns them.
        this.InitializeComponent(true);

        TitleText.Text = Script.Title;
        AuthorText.Text = ResourceKeys.EZ() + Script.Author;
        DescriptionText.Text = Script.Description;
        VersionText.Text = ResourceKeys.Ez() + Script.Version.ToString();
        // A null download count falls back to ResourceKeys.ay().
        DownloadsText.Text = (Script.Downloads?.ToString() ?? ResourceKeys.ay()) + ResourceKeys.eA();
        // Only a flag value of exactly 1 shows a badge.
        VerifiedBadge.IsVisible = Script.Verified == 1;
        FileAccessBadge.IsVisible = Script.FileAccess == 1;
        WebAccessBadge.IsVisible = Script.WebAccess == 1;
        InstalledBadge.IsVisible = isInstalled;
        UpdateBadge.IsVisible = false;
        
        if (isInstalled)
        {
            CheckScriptHubForInstalled();
        }
    }

    private void CheckScriptHubForInstalled()
    {
        var lscript = ScriptHub2.ScriptsById[Script.ID];
        Task.Factory.StartNew(LoadAndDispatch);
        return;

        void LoadAndDispatch()
        {
            hubScript = ScriptHubView.GetScriptData(Script.ID.ToString());
            // Controls may only be changed on the UI thread.
            Dispatcher.UIThread.Invoke(ApplyUpdateVisibility);
        }
        void ApplyUpdateVisibility()
        {
            if (hubScript == null)
                return;
               
            // Example: installed version 2 and hub version 3 shows the update badge, while equal
            // versions keep the installed badge.
            if (hubScript.Version > lscript.Version)
            {
                InstalledBadge.IsVisible = false;
                UpdateBadge.IsVisible = true;
            }
  
        }
        
    }
}
