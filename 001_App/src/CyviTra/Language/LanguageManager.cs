/*
 * Texts of the licence and update status line. Their wording is not part of this source: each
 * returns a placeholder, its own name.
 */
namespace CyviTra.Language
{
    public static class LanguageManager
    {
        public static class SplashScreen
        {
            public static string NowLicenseUsage0 => nameof(NowLicenseUsage0);
            public static string NowLicenseUsage1 => nameof(NowLicenseUsage1);
            public static string NowLicenseUsage3 => nameof(NowLicenseUsage3);
            public static string NowLicenseUsage4 => nameof(NowLicenseUsage4);
            public static string NowLicenseUsage5 => nameof(NowLicenseUsage5);
            public static string NowLicenseUsage6 => nameof(NowLicenseUsage6);
            public static string NowUpdateStatusMessage1 => nameof(NowUpdateStatusMessage1);
            public static string NowUpdateStatusMessage2 => nameof(NowUpdateStatusMessage2);
            public static string NowUpdateStatusMessage4 => nameof(NowUpdateStatusMessage4);
            public static string NowUpdateStatusMessage5 => nameof(NowUpdateStatusMessage5);
        }
    }
}
