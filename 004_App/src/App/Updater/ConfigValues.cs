/*
 * Holds fixed build values as string constants; even the numeric-looking ones are stored as text.
 */
namespace App.Updater {
    internal static class ConfigValues {
        public const string FirstCode = "825";
        public const string Token = "ba9728cf";
        public const string Label = "alpha";
        public const string SecondaryFlag = "1";
        public const string PrimaryFlag = "1";
    }
}
