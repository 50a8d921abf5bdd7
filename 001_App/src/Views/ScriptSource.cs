/*
 * Holds either a script name or ScriptHub data, one per constructor, and GetScriptContent turns
 * whichever is set into a string, preferring the hub data.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using CyviTra.Servers.Common.ScriptHub;
using A;
using App.Views;
using App.Views2;

namespace Views
{
    public class ScriptSource
    {
        public ScriptHubScriptData ScriptData;
        public string ScriptName;

        public ScriptSource(string s)
        {
            ScriptName = s;
        }
        public ScriptSource(ScriptHubScriptData content)
        {
            ScriptData = content;
        }
        public string GetScriptContent()
        {
            if(ScriptData == null)
            {
                string? num = ScriptName;
                if (num == null) return null;
                // The ?. keeps a null result null before [1..] drops its first character; a
                // one-character result becomes an empty string.
                return NameNormalizer.a(num, MainWindow.ScriptsDirectoryPath)?[1..];
            }
            else
            {
                return ScriptHub2.GetScriptFilePath(ScriptData);
            }
        }
    }
}
