/*
 * Image sources for embeds: Source holds a plain URL here, or a file name in the attachment
 * subclass.
 */
namespace DiscordWebhookHelper
{
    public abstract class ImageContent
    {
        public string Source;

        protected ImageContent()
        {
        }
    }

    public class UrlImageContent : ImageContent
    {
        public UrlImageContent(string url)
        {
            Source = url;
        }
    }
}
