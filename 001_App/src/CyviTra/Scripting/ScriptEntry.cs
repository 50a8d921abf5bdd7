/*
 * One script engine known to the ScriptRegistry: the file extensions it handles, its name, and a
 * way to set it up again. Engines are registered only in builds that define PRO.
 */
using System.Collections.Generic;

namespace CyviTra.Scripting;

public abstract class ScriptEntry
{
	/// <summary>
	/// The file extensions this engine runs, with or without the leading dot.
	/// </summary>
	public abstract IEnumerable<string> a();

	/// <summary>
	/// The engine's name, used when two engines claim one extension.
	/// </summary>
	public abstract string A();

	/// <summary>
	/// Sets the engine up again, dropping what it had loaded.
	/// </summary>
	public abstract void b();
}
