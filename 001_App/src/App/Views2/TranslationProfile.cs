/*
 * Keeps a static list of named translation profiles, and every constructor adds the new profile to
 * it and reports the count as a metric. Translations and folders belong to a profile by holding
 * its name as a string. A rename rewrites that string on each matching item, and removal
 * unregisters those items; both then reset and refresh the current item list view. Activate
 * records the active name on the UI thread and throws for a profile that is not in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Model;
using App.Views;
using Avalonia.Threading;
using wa;

namespace App.Views2;

public class TranslationProfile
{
	public const string DefaultProfileName = "Default Profile";

	public static List<TranslationProfile> Profiles = new List<TranslationProfile>();

	public static string ActiveProfileName = ResourceKeys.CD();

	public CyviTra.Translations.TranslationProfileSettings Settings = new CyviTra.Translations.TranslationProfileSettings();

	/// <summary>
	/// Skips the duplicate-name check and leaves Name null.
	/// </summary>
	public TranslationProfile()
	{
		Profiles.Add(this);
		ReportProfileCount();
	}

	public TranslationProfile(string d)
	{
		if (NameExists(d))
		{
			throw new Exception(ResourceKeys.Rv());
		}

		Settings = new CyviTra.Translations.TranslationProfileSettings
		{
			Name = d
		};
		Profiles.Add(this);
		ReportProfileCount();
	}

	public static void ReportProfileCount()
	{
		MainWindow.DiagnosticsCollector.A(new MetricEntry(ResourceKeys.RW(), Profiles.Count, false, false, false));
	}

	public void Rename(string d)
	{
		// Renaming to the profile's own current name is allowed, but any other taken name throws.
		if (NameExists(d) && Settings.Name != d)
		{
			throw new Exception(ResourceKeys.Rv());
		}

		// Items are matched by the old name, so they are updated before Settings.Name changes.
		foreach (Translation item in GetMatchingControls())
		{
			item.Settings.Profile = d;
		}

		foreach (Folder item2 in GetMatchingComponents())
		{
			item2.Config.Profile = d;
		}

		if (ActiveProfileName == Settings.Name)
		{
			ActiveProfileName = d;
		}
		Settings.Name = d;
		global::Views.ItemListView.Current.Reset();
		global::Views.ItemListView.Current.RefreshItems();
	}

	public void Remove()
	{
		Profiles.Remove(this);
		foreach (Translation item in GetMatchingControls())
		{
			item.Unregister();
		}

		foreach (Folder item2 in GetMatchingComponents())
		{
			item2.Unregister();
		}

		global::Views.ItemListView.Current.Reset();
		global::Views.ItemListView.Current.RefreshItems();
		ReportProfileCount();
	}

	private bool IsInProfile(Translation d)
	{
		return d.Settings.Profile == Settings.Name;
	}

	private bool IsInProfile(Folder d)
	{
		return d.Config.Profile == Settings.Name;
	}

	public static TranslationProfile FindByName(string d)
	{
		foreach (TranslationProfile item in Profiles)
		{
			if (item.Settings.Name == d)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Names compare exactly, with case included, and FindByName likewise returns the first exact
	/// match or null.
	/// </summary>
	public static bool NameExists(string d)
	{
		foreach (TranslationProfile item in Profiles)
		{
			if (item.Settings.Name == d)
			{
				return true;
			}
		}
		return false;
	}

	public static List<string> GetProfileNames()
	{
		List<string> list = new List<string>();
		foreach (TranslationProfile item in Profiles)
		{
			list.Add(item.Settings.Name);
		}
		return list;
	}

	public static string GenerateUniqueName()
	{
		int num = 1;
		string text = ResourceKeys.Rw() + num;
		// Tries suffix 1, 2, 3 and so on until a name is free, rebuilding the name list on each
		// pass.
		while (GetProfileNames().Contains(text))
		{
			num++;
			text = ResourceKeys.Rw() + num;
		}
		return text;
	}

	public static void EnsureDefaultProfile()
	{
		if (Profiles.Count == 0)
		{
			new TranslationProfile(ResourceKeys.CD());
		}
	}

	public static void Activate(TranslationProfile d)
	{
		Dispatcher.UIThread.Invoke(() =>
		{
			if (!Profiles.Contains(d))
			{
				throw new ArgumentException(ResourceKeys.tY());
			}
			ActiveProfileName = d.Settings.Name;
			// Before the item list view exists, only the active name is recorded.
			if (global::Views.ItemListView.Current != null)
			{
				global::Views.ItemListView.Current.ModeView.A(global::Views.ItemListView.Current.ModeView.A(d.Settings.Name));
				global::Views.ItemListView.Current.RefreshItems();
			}
		});
	}

	public List<Translation> GetMatchingControls()
	{
		return Translation.All.Where(IsInProfile).ToList();
	}

	public List<Folder> GetMatchingComponents()
	{
		return Folder.Instances.Where(IsInProfile).ToList();
	}
}
