/*
 * Where a script parameter is set: once for the script in its configuration dialog, or per
 * translation that runs the script.
 */
namespace CyviTra.Scripting.ScriptParameters;

public enum ScriptParameterCondition
{
	Configuration,
	Translation
}
