/*
 * Gathers file attachments, an optional comment and crash reports, then posts them as one
 * multipart form. Each file takes a running index when it is added. BuildPayload first adds every
 * file part, then, if anything was gathered, a JSON part describing the comment, the files by
 * index and each report. Attachments referenced by reports are resolved during the build: a
 * FileAttachment becomes another file part referenced by a prefixed file name, and a
 * TextAttachment contributes its text. SendAsync builds a fresh form on every call, so the
 * gathered items are sent again each time.
 */
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using StringResources;

namespace Licensing
{
	public class ReportUploader
	{
		private readonly string endpoint;
		private HttpClient client = new HttpClient();
		/// <summary>
		/// Shared by AddFile and AddReport, so indexes follow the order of those calls and are not
		/// reused.
		/// </summary>
		private int nextIndex = 0;
		private List<FileAttachment> files = new List<FileAttachment>();
		private List<CrashReport> reports = new List<CrashReport>();
		private string comment;

		public ReportUploader(string endpoint)
		{
			this.endpoint = endpoint;
		}

		public string GetComment()
		{
			return comment;
		}

		public void AddFile(string fileName, string contentType, string category, byte[] data)
		{
			FileAttachment fileObj = new FileAttachment(fileName, contentType, category, data);
			fileObj.Index = nextIndex;
			nextIndex++;
			files.Add(fileObj);
		}

		/// <summary>
		/// Only Dump gets an index here; Log and Exception.Trace keep their current Index, which is
		/// 0 unless it was set. The dump is not put in files, so it is absent from the JSON
		/// attachment list, but its index still names the part that ResolveFileToURL adds.
		/// </summary>
		public void AddReport(CrashReport embed)
		{
			if (embed.Dump != null)
			{
				FileAttachment? thumbnail = embed.Dump as FileAttachment;
				if (thumbnail != null)
				{
					thumbnail.Index = nextIndex;
					nextIndex++;
				}
			}
			reports.Add(embed);
		}

		/// <summary>
		/// The color argument becomes the report's Id.
		/// </summary>
		public void CreateReport(string? title = null, string? desc = null, FileAttachment? img = null, int color = 0x6631F7)
		{
			CrashReport embedObj = new CrashReport(title, desc, img, color);
			AddReport(embedObj);
		}
		public void SetComment(string content)
		{
			this.comment = content;
		}
		/// <summary>
		/// A comment counts even when it is empty; with no comment, files or reports, the form is
		/// sent with no parts.
		/// </summary>
		private bool HasContent()
		{
			return GetComment() != null || files.Count > 0 || reports.Count > 0;
		}
		/// <summary>
		/// File parts come first in the order added, parts for report attachments follow as the
		/// JSON is built, and the JSON part is added last.
		/// </summary>
		private MultipartFormDataContent BuildPayload()
		{
			var content = new MultipartFormDataContent();

			foreach (var file in files)
			{
				AddFileToContent(content, file);
			}
			if (HasContent())
			{
				var jPayloadJSON = new JObject();
				if (GetComment() != null)
				{
					jPayloadJSON.Add(StringTable.GetString1(), GetComment());
				}
				if (files.Count > 0)
				{
					JArray attachments = new JArray();
					foreach (var file in files)
					{
						var fileMeta = new JObject();
						// This index matches the number in the form field name that
						// AddFileToContent gives the same file.
						fileMeta.Add(StringTable.GetString2(), file.Index);
						fileMeta.Add(StringTable.GetString3(), file.Category);
						fileMeta.Add(StringTable.GetString4(), file.FileName);
						attachments.Add(fileMeta);
					}
					jPayloadJSON.Add(StringTable.GetString5(), attachments);
				}
				if (reports.Count > 0)
				{
					JArray embeds = new JArray();
					foreach (var embedData in reports)
					{
						var embed = new JObject();
						embed.Add(StringTable.GetString6(), embedData.Id);
						if (embedData.Title != null)
						{
							embed.Add(StringTable.GetString7(), embedData.Title);
						}
						if (embedData.Summary != null)
						{
							embed.Add(StringTable.GetString3(), embedData.Summary);
						}
						if (embedData.Dump != null)
						{
							var thumbnail = new JObject();
							// Each reference adds the bytes again, so a FileAttachment used by
							// several reports, or also passed to AddFile, is sent once per use.
							thumbnail.Add(StringTable.GetString8(), ResolveFileToURL(embedData.Dump, content));
							embed.Add(StringTable.GetString9(), thumbnail);
						}
						if (embedData.Log != null)
						{
							var image = new JObject();
							image.Add(StringTable.GetString8(), ResolveFileToURL(embedData.Log, content));
							embed.Add(StringTable.GetString10(), image);
						}
						if (embedData.Tags.Count > 0)
						{
							var fields = new JArray();
							foreach (var field in embedData.Tags)
							{
								var fieldData = new JObject();
								fieldData.Add(StringTable.GetString11(), field.Key);
								fieldData.Add(StringTable.GetString12(), field.Value);
								fieldData.Add(StringTable.GetString13(), field.Secret);
								fields.Add(fieldData);
							}
							embed.Add(StringTable.GetString14(), fields);
						}
						if (embedData.Exception != null)
						{
							var author = new JObject();
							author.Add(StringTable.GetString15(), embedData.Exception.TypeName);
							if (embedData.Exception.Trace != null)
							{
								author.Add(StringTable.GetString8(), ResolveFileToURL(embedData.Exception.Trace, content));
							}
							embed.Add(StringTable.GetString16(), author);
						}
						embeds.Add(embed);
					}
					jPayloadJSON.Add(StringTable.GetString17(), embeds);
				}
				var payload = new StringContent(jPayloadJSON.ToString());
				payload.Headers.ContentDisposition = new ContentDispositionHeaderValue(StringTable.GetString18());
				payload.Headers.ContentDisposition.Name = StringTable.GetString19();
				payload.Headers.ContentType = new MediaTypeHeaderValue(StringTable.GetString20());
				content.Add(payload);
			}
			return content;
		}

		/// <summary>
		/// A FileAttachment is added to composite and referenced as StringTable.GetString21() plus
		/// its file name; a TextAttachment returns its FileName unchanged; any other subtype yields
		/// StringTable.GetString0().
		/// </summary>
		private string ResolveFileToURL(Attachment fileOrURL, MultipartFormDataContent composite)
		{
			if (fileOrURL is FileAttachment)
			{
				var file = (FileAttachment)fileOrURL;
				AddFileToContent(composite, file);
				return StringTable.GetString21() + fileOrURL.FileName;
			}
			if (fileOrURL is TextAttachment)
			{
				return fileOrURL.FileName;
			}
			return StringTable.GetString0();
		}

		/// <summary>
		/// Data must not be null. The field name wraps the index in two table strings, so index 3
		/// gives GetString22() + "3" + GetString23().
		/// </summary>
		private void AddFileToContent(MultipartFormDataContent content, FileAttachment file)
		{
			var imageContent = new ByteArrayContent(file.Data, 0, file.Data.Length);
			imageContent.Headers.ContentDisposition = new ContentDispositionHeaderValue(StringTable.GetString18());
			imageContent.Headers.ContentDisposition.FileName = file.FileName;
			imageContent.Headers.ContentDisposition.Name = StringTable.GetString22() + file.Index.ToString() + StringTable.GetString23();
			imageContent.Headers.ContentType = new MediaTypeHeaderValue(file.ContentType);
			content.Add(imageContent);
		}

		/// <summary>
		/// Any exception from building or posting is written to the console and becomes a null
		/// result; a response with an error status is still returned.
		/// </summary>
		public async Task<HttpResponseMessage?> SendAsync()
		{
			try
			{
				return await client.PostAsync(endpoint, BuildPayload());
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
			return null;
		}
	}

	/// <summary>
	/// Index stays 0 until the uploader assigns it.
	/// </summary>
	public class FileAttachment : Attachment
	{
		public string ContentType;
		public string Category;
		public byte[] Data;
		public int Index;
		public FileAttachment(string fileName, string contentType, string category, byte[] data)
		{
			FileName = fileName;
			ContentType = contentType;
			Category = category;
			Data = data;
		}
	}

	public class TextAttachment : Attachment
	{
		public TextAttachment(string text)
		{
			FileName = text;
		}
	}

	public abstract class Attachment
	{
		public string FileName;
	}

	public class ExceptionInfo
	{
		public string TypeName;
		public Attachment Trace;
		public ExceptionInfo(string typeName)
		{
			TypeName = typeName;
		}
	}

	/// <summary>
	/// Id defaults to the same value CreateReport uses; Log and Exception are set only through
	/// their fields.
	/// </summary>
	public class CrashReport
	{
		public string Title;
		public string Summary;
		public Attachment Log;
		public Attachment Dump;
		public ExceptionInfo Exception;
		public List<ReportTag> Tags = new List<ReportTag>();
		public int Id = 0x6631F7;
		public CrashReport(string title = null, string summary = null, FileAttachment dump = null, int id = 0x6631F7)
		{
			Title = title;
			Summary = summary;
			Dump = dump;
			Id = id;
		}
	}

	public class ReportTag
	{
		public string Key;
		public string Value;
		public bool Secret;
		public ReportTag(string key, string value, bool secret = false)
		{
			Key = key;
			Value = value;
			Secret = secret;
		}
	}
}
