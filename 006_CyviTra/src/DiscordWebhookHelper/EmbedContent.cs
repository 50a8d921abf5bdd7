/*
 * Describes one embed: title, description, images, footer, fields and color, with fields starting
 * empty. The constructor sets only the main image, which it takes as an attached file; thumbnail
 * and footer are assigned afterward.
 */
using System.Collections.Generic;

namespace DiscordWebhookHelper
{
    public class EmbedContent
    {
        public string Title;
        public string Description;
        public ImageContent Thumbnail = null;
        public ImageContent Image;
        public FooterContent Footer = null;
        public List<EmbedField> Fields = new List<EmbedField>();
        public int Color = 0x6631F7;

        public EmbedContent(string title = null, string description = null, AttachmentFileContent image = null, int color = 0x6631F7)
        {
            Title = title;
            Description = description;
            Image = image;
            Color = color;
        }
    }
}
