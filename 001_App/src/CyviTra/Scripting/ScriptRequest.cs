/*
 * A request to run a script, handed to ScriptRegistry.ExecuteRequest.
 */
namespace CyviTra.Scripting;

public class ScriptRequest
{
}
