/*
 * Texts and links of the dialogs and the list page. Their wording is not part of this source:
 * each returns a placeholder, its own name.
 */
namespace CyviTra.Common
{
    public static class Config
    {
        public static string Title => nameof(Title);
        public static string PlusLink => nameof(PlusLink);
        public static string ProfileLimitLink => nameof(ProfileLimitLink);
    }
}

namespace CyviTra.Common.Language
{
    public static class Language
    {
        public static string Profile => nameof(Profile);
        public static string Of => nameof(Of);
        public static string PerMonth => nameof(PerMonth);
    }
}

namespace CyviTra.Common.APIHandling
{
}

namespace CyviTra.Common.Services
{
    public static class Assets
    {
        public static string AppIconSource => nameof(AppIconSource);
    }
}
