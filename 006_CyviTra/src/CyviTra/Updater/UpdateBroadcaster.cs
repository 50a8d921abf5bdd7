/*
 * Announces a release in a Discord channel through a webhook. Broadcast calls BroadcastToDiscord,
 * which wraps SendDiscordMessage so that any exception is printed instead of thrown.
 * SendDiscordMessage treats every BuildType other than "production", in any letter case, as beta,
 * then picks the matching beta or production change lists from the stored VersionInfo, adding a
 * summary embed plus an embed each for free changes, pro changes and notices that are not empty.
 * BuildNewFixedList and BuildItemList turn the string arrays into quoted Markdown lists.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using DiscordWebhookHelper;

namespace CyviTra.Updater
{
    public class UpdateBroadcaster
    {
        VersionInfo Version;
        string DiscordWebhookURL;
        
        public UpdateBroadcaster(VersionInfo version, string url)
        {
            this.Version = version;
            this.DiscordWebhookURL = url;
        }

        public async Task Broadcast()
        {
            await BroadcastToDiscord();
        }

        /// Sends a message out over Discord's webhook API
        public async Task BroadcastToDiscord()
        {
            try
            {
                await SendDiscordMessage();
            }
            catch(Exception exp)
            {
                Console.WriteLine(exp);
            }
        }

        /// Sends message to Discord 
        private async Task SendDiscordMessage()
        {
            DiscordWebhookMessage message = new DiscordWebhookMessage(DiscordWebhookURL);

            // A null BuildType throws here; BroadcastToDiscord catches and prints it, so nothing
            // is sent.
            bool isBeta = (Version.BuildType.ToLower() != "production");

            int embedColorCode;
            if (isBeta)
            {
                message.Message = "A new Beta version has been released.";
                // Beta and production messages use different embed colour values; the notice embed
                // further down uses a third.
                embedColorCode = 15105570;
            }
            else
            {
                message.Message = "The Production version has been updated to match the latest Beta version.";
                embedColorCode = 5763719;
            }

            EmbedContent embed = new EmbedContent(null, null, null, embedColorCode);
            embed.Fields.Add(new EmbedField(":link: Build Type", cw(Version.BuildType), true));
            embed.Fields.Add(new EmbedField(":hash: Build Number", cw(Version.Build.ToString()), true));
            // The date is the moment of sending, not a value from VersionInfo; the "d" pattern
            // leaves the day without a leading zero while month, hour and minute keep theirs.
            embed.Fields.Add(new EmbedField(":clock10: Build Date (UTC)", cw(DateTime.UtcNow.ToString("yyyy/MM/d HH:mm")), true));
            embed.Thumbnail = new UrlImageContent("https://www.product.example/images/logo-300x300.png");

            message.AddEmbed(embed);

            // Every change list must be non-null, since Length is read unguarded; an empty array
            // simply drops its section or embed.
            string[] freeNew = (isBeta) ? Version.BetaFreeNew : Version.FreeNew;
            string[] freeFixed = (isBeta) ? Version.BetaFreeFixed : Version.FreeFixed;
            if (freeNew.Length > 0 || freeFixed.Length > 0)
            {
                EmbedContent FreeNewFixed = new EmbedContent("FREE", null, null, embedColorCode);
                FreeNewFixed.Description = BuildNewFixedList("", freeNew, freeFixed);
                message.AddEmbed(FreeNewFixed);
            }

            string[] proNew = (isBeta) ? Version.BetaProNew : Version.ProNew;
            string[] proFixed = (isBeta) ? Version.BetaProFixed : Version.ProFixed;
            if (proNew.Length > 0 || proFixed.Length > 0)
            {
                EmbedContent ProNewFixed = new EmbedContent("PRO", null, null, embedColorCode);
                ProNewFixed.Description = BuildNewFixedList("", proNew, proFixed);
                message.AddEmbed(ProNewFixed);
            }

            string[] notice = (isBeta) ? Version.BetaNotice : Version.Notice;
            if (notice.Length > 0)
            {
                EmbedContent NoticeEmbed = new EmbedContent(":warning: NOTICE", BuildItemList("", notice), null, 15548997);
                message.AddEmbed(NoticeEmbed);
            }
            
            await message.TrySend();

            // function that puts code block around message
            static string cw(string message)
            {
                return "> ```" + message + "```";
            }
        }


        /// <summary>
        /// Returns an empty string when both arrays are empty; otherwise the prefix, then a "New"
        /// and a "Fixed" heading section for each non-empty array, each section starting with two
        /// line breaks.
        /// </summary>
        private string BuildNewFixedList(string prefix, string[] newItems, string[] fixedItems)
        {
            StringBuilder builder = new StringBuilder();
            if (newItems.Length > 0 || fixedItems.Length > 0)
            {
                builder.Append(prefix);
                if (newItems.Length > 0) builder.Append(BuildItemList("\r\n\r\n### :mega: New:", newItems));
                if (fixedItems.Length > 0) builder.Append(BuildItemList("\r\n\r\n### :tools: Fixed:", fixedItems));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Appends each item on its own line as a quoted bullet, so prefix "H" with items "a" and
        /// "b" gives "H\r\n&gt; - a\r\n&gt; - b", followed by the suffix.
        /// </summary>
        private string BuildItemList(string prefix, string[] items, string suffix = "")
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(prefix);
            foreach (var item in items)
            {
                builder.Append($"\r\n> - {item}");
            }
            builder.Append(suffix);
            return builder.ToString();
        }
    }
}
