/*
 * Hidden strings of the release record (VersionCatalog): version numbers, update-server address and
 * queries, release notes. Their text is not part of this source: each returns a placeholder, its own
 * name, and the two version numbers that are parsed return 0.
 */
namespace Resources
{
    internal static class StringTable
    {
        public static string GetString3() => nameof(GetString3);
        public static string GetString114() => "0";
        public static string GetString115() => "0";
        public static string GetString116() => nameof(GetString116);
        public static string GetString117() => nameof(GetString117);
        public static string GetString118() => nameof(GetString118);
        public static string GetString119() => nameof(GetString119);
        public static string GetString120() => nameof(GetString120);
        public static string GetString121() => nameof(GetString121);
        public static string GetString122() => nameof(GetString122);
        public static string GetString123() => nameof(GetString123);
        public static string GetString124() => nameof(GetString124);
        public static string GetString125() => nameof(GetString125);
        public static string GetString126() => nameof(GetString126);
        public static string GetString127() => nameof(GetString127);
        public static string GetString128() => nameof(GetString128);
        public static string GetString129() => nameof(GetString129);
        public static string GetString130() => nameof(GetString130);
        public static string GetString131() => nameof(GetString131);
        public static string GetString132() => nameof(GetString132);
        public static string GetString133() => nameof(GetString133);
        public static string GetString134() => nameof(GetString134);
        public static string GetString135() => nameof(GetString135);
        public static string GetString136() => nameof(GetString136);
        public static string GetString137() => nameof(GetString137);
        public static string GetString138() => nameof(GetString138);
        public static string GetString139() => nameof(GetString139);
        public static string GetString140() => nameof(GetString140);
        public static string GetString141() => nameof(GetString141);
        public static string GetString142() => nameof(GetString142);
        public static string GetString143() => nameof(GetString143);
        public static string GetString144() => nameof(GetString144);
        public static string GetString145() => nameof(GetString145);
        public static string GetString146() => nameof(GetString146);
        public static string GetString147() => nameof(GetString147);
        public static string GetString148() => nameof(GetString148);
    }
}
