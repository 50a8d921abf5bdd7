/*
 * Holds the parameters that scripts declare, keyed by the script's path relative to the scripts
 * folder. The engine that reads a script fills Parameters; views ask GetParameters for the ones of
 * one condition, and A has the registry scan its scripts again.
 */
using System.Collections.Generic;
using System.Linq;
using App.Views2;
using CyviTra.Scripting.ScriptParameters;

namespace CyviTra.Scripting;

public class ScriptParameterRegistry
{
	private readonly ScriptRegistry registry;

	public readonly Dictionary<string, List<ScriptParameter>> Parameters = new();

	public ScriptParameterRegistry(ScriptRegistry registry)
	{
		this.registry = registry;
	}

	/// <summary>
	/// A script that declares nothing, or an unknown path, gives an empty list.
	/// </summary>
	public List<ScriptParameter> GetParameters(string scriptPath, ScriptParameterCondition condition)
	{
		if (scriptPath == null || !Parameters.TryGetValue(scriptPath, out var parameters))
			return new List<ScriptParameter>();
		return parameters.Where(parameter => parameter.Condition == condition).ToList();
	}

	public void A()
	{
		registry.Scan();
	}
}
