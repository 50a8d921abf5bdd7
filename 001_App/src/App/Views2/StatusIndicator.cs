/*
 * Shows a small update button whose colour, tooltip and visibility follow update events from the
 * main window's server client. Clicking it switches both main windows to their first tab and hands
 * the click to the settings view's update request. Both handlers use a blocking Invoke, so the
 * button is only touched on the UI thread whatever thread raises the event. The constructor
 * subscribes through MainWindow.Instance, so that window must exist before this control is built.
 */
using System;
using App.Views;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace App.Views2;

public class StatusIndicator : UserControl
{
	internal Button StatusButton;

	public StatusIndicator()
	{
		this.InitializeComponent();
		MainWindow.Instance.ServerClient.af += OnUpdateStatusChanged;
		MainWindow.Instance.ServerClient.aF += OnDownloadProgress;
	}

	private void OnUpdateStatusChanged(object d, EventArgs e)
	{
		Dispatcher.UIThread.Invoke(() =>
		{
			// The status arrives as the sender, not in the event args, and any other sender is
			// ignored.
			if (d is global::A.j.UpdateStatus status)
			{
				switch (status)
				{
				case global::A.j.UpdateStatus.Completed:
					StatusButton.IsVisible = true;
					StatusButton.Background = ControlExtensions2.GetBrushResource("MainText");
					ControlExtensions2.SetTooltipText(StatusButton, "Update completed!\nYou will need to reload the Toolbox for the new version.");
					break;
				case global::A.j.UpdateStatus.Failed:
					StatusButton.IsVisible = true;
					StatusButton.Background = ControlExtensions2.GetBrushResource("Error");
					ControlExtensions2.SetTooltipText(StatusButton, "Update failed, check log for more info.");
					break;
				case global::A.j.UpdateStatus.Available:
					StatusButton.IsVisible = true;
					StatusButton.Background = ControlExtensions2.GetBrushResource("ButtonBackgroundActive");
					ControlExtensions2.SetTooltipText(StatusButton, "Update available!\nClick to download.");
					break;
				case global::A.j.UpdateStatus.Downloaded:
					StatusButton.IsVisible = true;
					StatusButton.Background = ControlExtensions2.GetBrushResource("Good");
					ControlExtensions2.SetTooltipText(StatusButton, "Latest version downloaded.\nClick to update.");
					break;
				// None and UpToDate hide the button, and values without a case leave it unchanged.
				case global::A.j.UpdateStatus.None:
				case global::A.j.UpdateStatus.UpToDate:
					StatusButton.IsVisible = false;
					break;
				}
			}
		});
	}

	private void OnDownloadProgress(object d, EventArgs e)
	{
		Dispatcher.UIThread.Invoke(() =>
		{
			// Only the tooltip changes during a download, and the percentage is rounded, so 42.6
			// shows as "Update 43%".
			ControlExtensions2.SetTooltipText(StatusButton, "Update " + Math.Round((e as global::A.j.DownloadProgressArgs).aP) + "%");
		});
	}

	private void OnStatusButtonClick(object d, RoutedEventArgs e)
	{
		MainWindow.Instance.MainTabs.SelectedIndex = 0;
		global::Views.MainWindow.Instance.mainTabs.SelectedIndex = 0;
		global::Views.MainWindow.Instance.JR.HandleUpdateRequest();
	}

	/// <summary>
	/// Loads the markup only when d is true, then binds StatusButton by the name
	/// CheckForUpdatesButton; it stays null when no name scope is found.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	[global::System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
	public void InitializeComponent(bool d = true)
	{
		if (d)
		{
			AvaloniaXamlLoader.Load(this);
		}

		var nameScope = this.FindNameScope();
		StatusButton = nameScope?.Find<Button>("CheckForUpdatesButton");
	}
}
