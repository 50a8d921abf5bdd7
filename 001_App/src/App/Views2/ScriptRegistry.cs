/*
 * Keeps script entries in a list plus an index keyed by normalized extension, so a file path finds
 * its script through its extension. Register, Prepare and ReinitializeScripts carry
 * Conditional("PRO"), so calls to them are left out of builds that do not define PRO. Scan
 * handlers are added and removed with compare-and-swap loops rather than locks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using A;
using CyviTra.Scripting;
using wa;

namespace App.Views2;

public class ScriptRegistry
{
	private readonly List<ScriptEntry> scripts;

	private readonly Dictionary<string, ScriptEntry> scriptIndex;

	public int LoadedCount;

	public readonly List<string> Directories = new List<string>();

	private EventHandler scanStarted;

	private EventHandler scanCompleted;

	private readonly ScriptParameterRegistry parameters;

	public List<ScriptEntry> Scripts
	{
		get
		{
			return scripts;
		}
	}

	public Dictionary<string, ScriptEntry> ScriptIndex
	{
		get
		{
			return scriptIndex;
		}
	}

	/// <summary>
	/// Combines the handler with the current delegate and retries if another thread swapped it in
	/// the meantime, so concurrent adds are not lost.
	/// </summary>
	public void AddScanStarted(EventHandler d)
	{
		EventHandler eventHandler = scanStarted;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, d);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref scanStarted, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Uses the same retry loop with Delegate.Remove, and removing a handler that was never added
	/// leaves the list as it was.
	/// </summary>
	public void RemoveScanStarted(EventHandler d)
	{
		EventHandler eventHandler = scanStarted;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, d);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref scanStarted, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Uses the same pattern for the scan-completed handlers.
	/// </summary>
	public void AddScanCompleted(EventHandler d)
	{
		EventHandler eventHandler = scanCompleted;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, d);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref scanCompleted, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveScanCompleted(EventHandler d)
	{
		EventHandler eventHandler = scanCompleted;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, d);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref scanCompleted, value2, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public ScriptParameterRegistry Runner
	{
		get
		{
			return parameters;
		}
	}

	public ScriptRegistry()
	{
		scripts = new List<ScriptEntry>();
		scriptIndex = new Dictionary<string, ScriptEntry>();
		// Created last, after both collections exist, and handed this registry before the
		// constructor returns.
		parameters = new ScriptParameterRegistry(this);
	}

	[Conditional("PRO")]
	public void Register(ScriptEntry d)
	{
		// The entry joins Scripts even when all of its names clash.
		Scripts.Add(d);
		foreach (string item in d.a())
		{
			// Leading dots are trimmed first, so ".txt" and "txt" reach NameNormalizer.A as the
			// same text.
			string text = NameNormalizer.A(item.TrimStart('.'));
			// First registration wins: a clash is only written to the console and never replaces
			// the indexed entry.
			if (ScriptIndex.TryGetValue(text, out var value))
			{
				Console.WriteLine(ResourceKeys.RY() + text + ResourceKeys.Ry() + d.A() + ResourceKeys.RZ() + value.A() + ResourceKeys.Rz());
			}
			else
			{
				ScriptIndex[text] = d;
			}
		}
	}

	[Conditional("PRO")]
	public void Prepare()
	{
	}

	/// <summary>
	/// Raises the scan handlers around a new set-up of every engine, so views that list scripts or
	/// their parameters read them again.
	/// </summary>
	public void Scan()
	{
		scanStarted?.Invoke(this, EventArgs.Empty);
		ReinitializeScripts();
		scanCompleted?.Invoke(this, EventArgs.Empty);
	}

	[Conditional("PRO")]
	public void ReinitializeScripts()
	{
		foreach (ScriptEntry item in this.Scripts)
		{
			item.b();
		}
	}

	public Task<object> ExecuteScript(string d, System.Collections.Generic.IDictionary<string, object> e, System.Collections.Generic.IDictionary<string, object> f = null, string g = "default")
	{
		return Task.FromResult<object>(null);
	}

	public Task<object> ExecuteScriptWithTrigger(string d, System.Collections.Generic.IDictionary<string, object> e = null, string f = "default", ScriptTriggerType g = ScriptTriggerType.Unknown)
	{
		// Wraps the trigger type in a new first dictionary under a resource key and passes the
		// caller's dictionary as the second one.
		return this.ExecuteScript(d, new System.Collections.Generic.Dictionary<string, object> { [ResourceKeys.rb()] = g }, e, f);
	}

	public Task<object> ExecuteRequest(ScriptRequest d)
	{
		return this.RunRequest(d, null);
	}

	private Task<object> RunRequest(ScriptRequest d, ScriptEntry e = null)
	{
		return Task.FromResult<object>(null);
	}

	public bool TryGetScript(string d, out ScriptEntry e)
	{
		// Matches on the path's extension alone, so any file with a registered extension finds
		// that entry.
		return this.ScriptIndex.TryGetValue(GetExtensionKey(d), out e);
	}

	private static string GetExtensionKey(string d)
	{
		string extension = Path.GetExtension(d);
		if (extension == null)
		{
			return null;
		}

		// For "Song.MID" the extension ".MID" is trimmed to "MID" before normalizing, matching how
		// Register builds keys.
		return NameNormalizer.A(extension.TrimStart('.'));
	}
}
