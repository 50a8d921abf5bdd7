/*
 * Holds an embed footer's text; its optional Image is set after construction.
 */
namespace DiscordWebhookHelper
{
    public class FooterContent
    {

        public string Text;
        public ImageContent Image;

        public FooterContent(string text)
        {
            Text = text;
        }
    }
}
