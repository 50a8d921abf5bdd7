/*
 * Texts of the views. Their wording is not part of this source: each returns a placeholder, its
 * own name.
 */
namespace App.Views
{
    public static class Strings
    {
        public static string BIND => nameof(BIND);
        public static string TAP => nameof(TAP);
        public static string SURE_RESET_KEYS_MESSAGE => nameof(SURE_RESET_KEYS_MESSAGE);
        public static string SURE_RESET_KEYS_CONFIRM => nameof(SURE_RESET_KEYS_CONFIRM);
        public static string InvalidNumberError => nameof(InvalidNumberError);
        public static string AlreadyExistsError => nameof(AlreadyExistsError);
        public static string Error => nameof(Error);
        public static string PlaceHolder => nameof(PlaceHolder);
        public static string TransparentOverlayDebugWindow => nameof(TransparentOverlayDebugWindow);
        public static string ModalTranslateScriptWarning => nameof(ModalTranslateScriptWarning);
    }
}
