/*
 * Resource keys shared by the views' markup and code, held under their own names.
 */
namespace MIDIrix_CrossPlatform.ui.util
{
    public static class UIConstants
    {
        public const string TOOLTIP_COPY_TO_CLIPBOARD = nameof(TOOLTIP_COPY_TO_CLIPBOARD);
    }
}
