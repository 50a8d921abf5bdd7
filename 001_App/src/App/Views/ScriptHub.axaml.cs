/*
 * Hosts the script hub control in a floating window and keeps at most one shown instance in a
 * static field. The constructor gives all three script list panels the same selection callback,
 * then builds the window. Show closes any earlier instance first and returns with a message when
 * LicenseManager.EnforceLicense is false. Otherwise it registers itself, centres the window and
 * subscribes to parameter changes. Search text and selections go to all three panels, so they stay
 * in step.
 */
using Avalonia.Controls;
using CyviTra.Servers.Common.ScriptHub;
using System;
using CyviTra.UI.Generic;
using Avalonia.Interactivity;
using App.Views2;
using Views;
using wa;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace App.Views;

public partial class ScriptHubView : UserControl {
	/// <summary>
	/// Show sets this and CloseInstance clears it, so it is null whenever no hub is open.
	/// </summary>
	private static ScriptHubView? _instance = null;
	
	// Get static instance of ScriptHubView
	public static ScriptHubView? GetInstance() => _instance;
	
	// Set static instance of ScriptHubView
	private static void SetInstance(ScriptHubView? instance) => _instance = instance;
	
	public FloatingWindow HostWindow;
	
	/// <summary>
	/// Values must follow the TabItem order in the XAML, because SelectTab casts them straight to
	/// SelectedIndex.
	/// </summary>
	public enum HubTab
	{
		Browse = 0,
		Installed = 1,
		Local = 2
	}
		
	// Initialization
	public ScriptHubView(Action<ScriptSource>? onSelect = null)
	{
		InitializeComponent(true);
		
		InstalledPanel.SetSelectionHandler(onSelect);
		BrowsePanel.SetSelectionHandler(onSelect);
		LocalPanel.SetSelectionHandler(onSelect);
		
		Options.AddClearRequestedHandler(OnSearch);
		OnInitialized();
		
		// Construct window layout
		HostWindow = new FloatingWindow(this, ResourceKeys.ScriptHubWindowTitle(), true, true) {
			Height = 550,
			Width = 900,
			CanResize = true,
			MinHeight = 300,
			MinWidth = 700
		};
		HostWindow.ShowHeader = true;
		HostWindow.MaximizeEnabled = true;
		HostWindow.IsBackdropEnabled = true;
	}
		
	// Open this window
	public void Show() {
		// Closing first means a second Show replaces the window instead of stacking one. It also
		// runs when the licence check then fails, leaving no hub open.
		CloseInstance();
		
		// Don't open without a valid license
		if (!LicenseManager.EnforceLicense) {
			new HostView().Show(ResourceKeys.ScriptHubDisabled());
			
			return;
		}
		
		SetInstance(this);
		
		HostWindow.Display();
		HostWindow.PositionWindow(FloatingWindow.WindowPosition.AbsoluteCenter);
		MainWindow.Current2.ScriptParameterService.AddScanCompleted(OnParametersChanged);

		if (!SettingsManager.CurrentSettings.HasSeenScriptHubWarning) {
			MessageBoxWindow.Create(
				ResourceKeys.ScriptHubTitle(),
				ResourceKeys.ScriptHubHelpDialog(),
				[MessageBoxResult.Ok],
				_ => {
					// Goes through GetInstance rather than this, so a hub closed before the dialog
					// is answered is skipped.
					GetInstance()?.HostWindow?.Activate();
					SettingsManager.CurrentSettings.HasSeenScriptHubWarning = true;
				}
			);
		}
	}
		
	// Closes this window
	public static void CloseInstance() {
		GetInstance()?.HostWindow?.Close();
		SetInstance(null);
	}
	
	// Gets a script's info via its id
	public static ScriptHubScriptData? GetScriptData(string assetId) {
		return ScriptHub2.FetchScript(assetId, false);
	}

	// Filters all panels by the current search text
	private void OnSearch(object? sender, RoutedEventArgs e) {
		// Each panel gets the same text, so the filter still holds after switching tabs.
		InstalledPanel.FilterScripts(Options.GetSearchText());
		BrowsePanel.FilterScripts(Options.GetSearchText());
		LocalPanel.FilterScripts(Options.GetSearchText());
	}
	
	// Fills the three panels: the hub's scripts (fetched off the UI thread), the installed ones
	// and the files of the scripts folder.
	public new void OnInitialized() {
		Task.Run(ScriptHub2.FetchScripts).ContinueWith(fetch => Dispatcher.UIThread.Post(() => BrowsePanel.SetScriptNames(fetch.Result)));
		InstalledPanel.SetScriptNames(ScriptHub2.ScriptsById.Values.ToList());
		DirectoryInfo scriptsDir = new DirectoryInfo(MainWindow.ScriptsDirectoryPath);
		LocalPanel.SetScriptNames(scriptsDir.Exists ? scriptsDir.GetFiles("*", SearchOption.AllDirectories).Select(file => file.FullName).ToList() : new List<string>());
	}
	
	// Selects and reveals the given script in every panel
	public void ApplyOptions(ScriptSource source) {
		InstalledPanel.SelectScript(source);
		InstalledPanel.ScrollToScript(source);
		BrowsePanel.SelectScript(source);
		BrowsePanel.ScrollToScript(source);
		LocalPanel.SelectScript(source);
		LocalPanel.ScrollToScript(source);
	}
	
	// Force change the current tab
	public void SelectTab(HubTab tab) {
		HubTabs.SelectedIndex = (int) tab;
	}

	private void OnParametersChanged(object? sender, EventArgs e) {
		OnInitialized();
	}
}
