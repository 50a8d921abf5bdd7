/*
 * What started a script run; the runner receives it with the run's data.
 */
namespace CyviTra.Scripting;

public enum ScriptTriggerType
{
	Unknown,
	Manual
}
