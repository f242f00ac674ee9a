// Stands in for UnityEngine.WWW and UnityEngine.WWWForm: web requests started in the constructor and polled
// each frame through isDone, sent with one shared HttpClient (so the standard proxy settings apply).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		// Created on first use, so a proxy set beforehand (HttpClient.DefaultProxy) is honoured.
		static readonly Lazy<HttpClient> client = new Lazy<HttpClient>(() => new HttpClient());
		static int pending;

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		string body = string.Empty, failure;

		/// <summary>True while any request is in flight.</summary>
		public static bool AnyPending { get { return Volatile.Read(ref pending) > 0; } }

		public string url { get; private set; }
		public bool isDone { get { return done; } }
		public string error { get { return done ? failure : null; } }
		public string text { get { return done ? body : string.Empty; } }

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			Interlocked.Increment(ref pending);
			Task.Run(() => Send(form));
		}

		async Task Send(WWWForm form)
		{
			try
			{
				using (HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url))
				{
					if (form != null)
						request.Content = form.Content();
					using (HttpResponseMessage response = await client.Value.SendAsync(request, cancel.Token))
					{
						body = await response.Content.ReadAsStringAsync(cancel.Token);
						if (!response.IsSuccessStatusCode)
							failure = ((int)response.StatusCode + " " + response.ReasonPhrase).TrimEnd();
					}
				}
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
			finally
			{
				done = true;
				Interlocked.Decrement(ref pending);
			}
		}

		/// <summary>Aborts the request if it is still in flight.</summary>
		public void Dispose()
		{
			if (!done)
				cancel.Cancel();
		}
	}

	public class WWWForm
	{
		class Part
		{
			public string name, fileName, mimeType;
			public byte[] data;
		}

		readonly List<Part> parts = new List<Part>();

		public void AddField(string fieldName, string value)
		{
			parts.Add(new Part { name = fieldName, data = Encoding.UTF8.GetBytes(value ?? string.Empty), mimeType = "text/plain; charset=utf-8" });
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			parts.Add(new Part { name = fieldName, data = contents ?? new byte[0], fileName = fileName ?? fieldName + ".dat", mimeType = mimeType ?? "application/octet-stream" });
		}

		// Fields and files in the order they were added.
		internal MultipartFormDataContent Content()
		{
			MultipartFormDataContent content = new MultipartFormDataContent();
			foreach (Part p in parts)
			{
				ByteArrayContent c = new ByteArrayContent(p.data);
				c.Headers.ContentType = MediaTypeHeaderValue.Parse(p.mimeType);
				ContentDispositionHeaderValue d = new ContentDispositionHeaderValue("form-data") { Name = "\"" + p.name + "\"" };
				if (p.fileName == string.Empty)
					d.Parameters.Add(new NameValueHeaderValue("filename", "\"\""));
				else if (p.fileName != null)
				{
					// filename* carries the exact name (RFC 5987); filename gets a copy stripped of quotes,
					// backslashes and control characters, which a quoted string cannot hold as they are.
					StringBuilder plain = new StringBuilder(p.fileName);
					for (int i = 0; i < plain.Length; i++)
						if (plain[i] < ' ' || plain[i] == '"' || plain[i] == '\\' || plain[i] == '\x7f')
							plain[i] = '_';
					d.FileName = "\"" + plain + "\"";
					d.FileNameStar = p.fileName;
				}
				c.Headers.ContentDisposition = d;
				content.Add(c);
			}
			return content;
		}
	}
}
