/*
 * Holds one name and value pair shown in an embed; Inline stays false unless the caller passes
 * true.
 */
namespace DiscordWebhookHelper
{
    public class EmbedField
    {
        public string Name;
        public string Value;
        public bool Inline = false;

        public EmbedField(string name, string value, bool inline = false)
        {
            Name = name;
            Value = value;
            Inline = inline;
        }
    }
}
