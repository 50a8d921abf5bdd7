/*
 * Texts of the about view. Their wording is not part of this source: each returns a placeholder,
 * its own name.
 */
namespace App
{
    public static class Localizer
    {
        public static string Windows() => nameof(Windows);
        public static string ACVel() => nameof(ACVel);
        public static string Window_About_Copyright() => nameof(Window_About_Copyright);
        public static string Window_About_Copyright2() => nameof(Window_About_Copyright2);
        public static string Window_About_VersionInfoIntro() => nameof(Window_About_VersionInfoIntro);
        public static string Window_About_Count() => nameof(Window_About_Count);
        public static string Window_About_Count2() => nameof(Window_About_Count2);
        public static string Window_About_Minimise() => nameof(Window_About_Minimise);
        public static string Debug_Open() => nameof(Debug_Open);
    }
}
