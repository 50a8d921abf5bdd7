/*
 * Builds a webhook message from text, file attachments and embeds, then posts it as one multipart
 * form. The Add methods only record content and hand out sequential file IDs from a shared
 * counter; nothing is serialized until TrySend calls GenerateData. GenerateData writes each
 * AddAttachment file as a "files[N]" part, then builds the payload_json part, adding embed image
 * files as it reaches them. Every part name and attachment reference comes from the FileID set at
 * add time, and each send rebuilds the form from the stored lists.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace DiscordWebhookHelper
{
    public class DiscordWebhookMessage
    {
        private readonly string WebhookURL;
        /// <summary>
        /// One static HttpClient is shared by every message instance, so sending does not create a
        /// new client per message.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// Only files added through AddAttachment go here; embed image files are not stored in this
        /// list but are written out during GenerateData.
        /// </summary>
        private List<AttachmentFileContent> Attachments = new List<AttachmentFileContent>();
        private List<EmbedContent> Embeds = new List<EmbedContent>();

        public string Message { get; set; }

        /// <summary>
        /// Next free file ID, shared by AddAttachment and AddEmbed so IDs do not repeat across
        /// both. Example: two AddAttachment calls get 0 and 1, then an embed with an attached image
        /// and thumbnail gets 2 and 3.
        /// </summary>
        private int AttachmentCount = 0;

        public DiscordWebhookMessage(string url)
        {
            WebhookURL = url;
        }

        // For each file the users wants to attach, it is added to an attachments set. Each attachment has to reference an Embed field in payload_json
        public void AddAttachment(string fileName, string mediaType, string description, byte[] fileData)
        {
            var attachment = new AttachmentFileContent(fileName, mediaType, description, fileData);
            // This ID becomes both the "files[ID]" part name in AddFile and the "id" entry in the
            // attachments array, which ties the two together.
            attachment.FileID = AttachmentCount;

            AttachmentCount += 1;

            Attachments.Add(attachment);
        }

        // Add Embeds to the message, Embeds can show images, thumbnails, title, and a description
        public void AddEmbed(EmbedContent embed)
        {
            // image is nullable
            if (embed.Image != null && embed.Image is AttachmentFileContent attachmentFileContent)
            {
                // Embed files get their ID now, at add time, although their file part is only
                // written when GenerateData reaches this embed.
                attachmentFileContent.FileID = AttachmentCount;
                AttachmentCount += 1;
            }
            // No null check is needed here because the type pattern is false for null; a URL
            // thumbnail takes no ID.
            if (embed.Thumbnail is AttachmentFileContent thumbnailFileContent)
            {
                thumbnailFileContent.FileID = AttachmentCount;
                AttachmentCount += 1;
            }
            // Footer is checked first because its Image is read through it; a footer with no image
            // or with a URL image takes no ID.
            if (embed.Footer != null && embed.Footer.Image is AttachmentFileContent footerFileContent)
            {
                footerFileContent.FileID = AttachmentCount;
                AttachmentCount += 1;
            }
            Embeds.Add(embed);
        }

        /// <summary>
        /// The image here can only be an attached file; thumbnails, footers and fields have to be
        /// set on an EmbedContent passed to the other overload.
        /// </summary>
        public void AddEmbed(string title = null, string description = null, AttachmentFileContent image = null, int color = 0x6631F7)
        {
            var embed = new EmbedContent(title, description, image, color);
            AddEmbed(embed);
        }

        // Checks to see if this message has any content for payload_json
        private bool HasJsonContent()
        {
            // Attachments alone count as JSON content because their IDs and descriptions must be
            // listed in payload_json. Example: a message with one file and no text still gets a
            // payload holding just an attachments array.
            return Message != null || Attachments.Count > 0 || Embeds.Count > 0;
        }

        private MultipartFormDataContent GenerateData()
        {
            // A fresh form is built on each call, so calling TrySend again posts the same content
            // again.
            var data = new MultipartFormDataContent();

            // Plain attachments are written as parts before any embed files, which are appended
            // later from inside the embed loop.
            foreach (var attachment in Attachments)
            {
                AddFile(data, attachment);
            }

            if (HasJsonContent())
            {
                // Add additional, detailed information as additional json content
                var jsonObject = new JObject(); // payload_json

                // Regular content that users will use to enter regular text
                if (Message != null)
                {
                    // The actual content of the message that users will see
                    jsonObject.Add("content", Message);
                }


                if (Attachments.Count > 0)
                {
                    // Add custom attachments to this message
                    var attachmentsArray = new JArray(); // attachments

                    foreach (var attachment in Attachments)
                    {
                        var attachmentChild = new JObject();
                        // Must equal the number in the matching "files[N]" part name that AddFile
                        // sets.
                        attachmentChild.Add("id", attachment.FileID);
                        attachmentChild.Add("description", attachment.FileDescription);
                        // Source is the file name given to AddAttachment, the same value AddFile
                        // puts in that part's FileName.
                        attachmentChild.Add("filename", attachment.Source);
                        attachmentsArray.Add(attachmentChild);
                    }
                    jsonObject.Add("attachments", attachmentsArray);
                }

                if (Embeds.Count > 0)
                {
                    // Add custom embeds to this message
                    var embedArray = new JArray(); // embeds
                    foreach (var embed in Embeds)
                    {
                        var embedObject = new JObject();
                        // Color is always written, even for an embed with no title or description,
                        // and falls back to the default set in EmbedContent.
                        embedObject.Add("color", embed.Color);

                        if (embed.Title != null)
                        {
                            embedObject.Add("title", embed.Title);
                        }

                        if (embed.Description != null)
                        {
                            embedObject.Add("description", embed.Description);
                        }

                        if (embed.Image != null)
                        {
                            var image = new JObject();
                            // AddImageContent may append a file part to data as a side effect, so
                            // the form gains the file at the moment its URL is written here.
                            image.Add("url", AddImageContent(embed.Image, data));
                            embedObject.Add("image", image);
                        }

                        if (embed.Thumbnail != null)
                        {
                            var image = new JObject();
                            image.Add("url", AddImageContent(embed.Thumbnail, data));
                            embedObject.Add("thumbnail", image);
                        }

                        // Fields starts as an empty list in EmbedContent, so the fields key is
                        // left out unless fields were added.
                        if (embed.Fields.Count > 0)
                        {
                            var fields = new JArray();
                            foreach (var field in embed.Fields)
                            {
                                var fieldObject = new JObject();
                                fieldObject.Add("name", field.Name);
                                fieldObject.Add("value", field.Value);
                                fieldObject.Add("inline", field.Inline);
                                fields.Add(fieldObject);
                            }
                            embedObject.Add("fields", fields);
                        }

                        // The footer text is written whenever a footer exists; icon_url is added
                        // only when the footer also has an image.
                        if (embed.Footer != null)
                        {
                            var footerObject = new JObject();
                            footerObject.Add("text", embed.Footer.Text);

                            if (embed.Footer.Image != null)
                            {
                                footerObject.Add("icon_url", AddImageContent(embed.Footer.Image, data));
                            }

                            embedObject.Add("footer", footerObject);
                        }

                        embedArray.Add(embedObject);
                    }
                    jsonObject.Add("embeds", embedArray);
                }

                // This part carries all non-file data and is added after every file part,
                // including embed files appended while the JSON was being built.
                var jsonContent = new StringContent(jsonObject.ToString());
                jsonContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
                jsonContent.Headers.ContentDisposition.Name = "payload_json";
                jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                data.Add(jsonContent);
            }

            return data;
        }

        // If this content is a URL, we simply return it as is, otherwise if it's an attachment we use the attachment:// syntax so this file can be referenced in future Embeds
        private String AddImageContent(ImageContent imageContent, MultipartFormDataContent data)
        {
            if (imageContent is AttachmentFileContent attachmentFileContent)
            {
                AddFile(data, attachmentFileContent);
                return "attachment://" + imageContent.Source;
            } else if (imageContent is UrlImageContent)
            // Non-attachment content (e.g: thumbnails with URLs) work as is
            {
                return imageContent.Source;
            }

            // Any other ImageContent subclass yields an empty URL string.
            return "";
        }

        private void AddFile(MultipartFormDataContent data, AttachmentFileContent fileContent)
        {
            // A null FileData throws here, inside GenerateData, and TrySend catches it and returns
            // null.
            var bytearrayContent = new ByteArrayContent(fileContent.FileData, 0, fileContent.FileData.Length);
            bytearrayContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
            bytearrayContent.Headers.ContentDisposition.FileName = fileContent.Source;
            bytearrayContent.Headers.ContentDisposition.Name = "files[" + fileContent.FileID.ToString() + "]"; // reference the file ID that was provided in addatachment
            // MediaType must parse as a media type such as "image/png", or this constructor
            // throws, which TrySend also catches.
            bytearrayContent.Headers.ContentType = new MediaTypeHeaderValue(fileContent.MediaType);

            data.Add(bytearrayContent);
        }

        // Attempt to send this message to the webhook
        public async Task<HttpResponseMessage> TrySend()
        {
            try
            {
                var data = GenerateData();
                // PostAsync does not throw on an error HTTP status, so a rejected message comes
                // back as a response; only exceptions from building or sending reach the catch.
                return await Client.PostAsync(WebhookURL, data);
            }
            catch (Exception e)
            {
                // Failures are only written to the console; callers have to treat a null result as
                // a failed send.
                Console.WriteLine(e);
                return null;
            }
        }
    }
}
