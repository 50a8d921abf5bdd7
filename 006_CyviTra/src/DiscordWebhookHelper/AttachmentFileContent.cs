/*
 * Holds one uploaded file's name, media type, description and bytes; the file name is kept in
 * Source, and FileID is assigned later by DiscordWebhookMessage.
 */
namespace DiscordWebhookHelper
{
    public class AttachmentFileContent : ImageContent
    {
        public string MediaType;
        public string FileDescription;
        public byte[] FileData;
        public int FileID;

        public AttachmentFileContent(string fileName, string mediaType, string fileDescription, byte[] fileData)
        {
            Source = fileName;
            MediaType = mediaType;
            FileDescription = fileDescription;
            FileData = fileData;
        }
    }
}
