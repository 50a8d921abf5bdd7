/*
 * Texts of the script views. Their wording is not part of this source: each returns a
 * placeholder, its own name.
 */
namespace CyviTra.Common
{
    public static class Localise_String_Classes
    {
        public static class Localisable_Strings
        {
            public static string Script_BasePath => nameof(Script_BasePath);
            public static string Script_NotFound => nameof(Script_NotFound);
            public static string Script_TimeStampFormat => nameof(Script_TimeStampFormat);
            public static string Script_Title => nameof(Script_Title);
            public static string Script_FilePath => nameof(Script_FilePath);
            public static string Script_Timestamp => nameof(Script_Timestamp);
            public static string Parameter_ScriptHasNoParameters => nameof(Parameter_ScriptHasNoParameters);
            public static string Parameter_ScriptParameterNotNeeded => nameof(Parameter_ScriptParameterNotNeeded);
            public static string Parameter_TextMode => nameof(Parameter_TextMode);
            public static string Status_Title => nameof(Status_Title);
            public static string Common_Configure => nameof(Common_Configure);
            public static string Common_Edit => nameof(Common_Edit);
            public static string Common_Delete => nameof(Common_Delete);
        }
    }
}
