// Stands in for the game's web service (getplanes.php, upload.php, log_play.php), keeping planes in memory while it
// runs. Routes go by path whatever the host name, so the game's *.example hosts reach it through an HTTP proxy.
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace PlaneService
{
	public static class PlaneServiceApp
	{
		class Plane
		{
			public string url, name, author, notes, config;
			public int dbid;
			public bool isPublic;
		}

		static readonly JsonSerializerOptions json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		const string Chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

		/// <summary>Builds the app with its routes; each app keeps its own planes.</summary>
		public static WebApplication Create(string[] args)
		{
			// No config file watching, and no logging, so the game's console keeps only the "play:" lines.
			WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
			{
				Args = ["--hostBuilder:reloadConfigOnChange=false", .. args ?? []],
				ContentRootPath = AppContext.BaseDirectory
			});
			builder.Logging.ClearProviders();
			WebApplication app = builder.Build();

			List<Plane> planes = new List<Plane>();
			int nextDbid = 1;

			app.MapGet("/lift/{version}/getplanes.php", (HttpRequest req) =>
			{
				string id = req.Query["id"].ToString();
				bool full = req.Query["full"] == "1";
				List<object> list = new List<object>();
				lock (planes)
				{
					foreach (Plane p in planes)
					{
						if (id != string.Empty && p.url != id)
							continue;
						int pub = p.isPublic ? 1 : 0;
						list.Add(full
							? new { p.url, p.name, p.author, @public = pub, p.config, p.dbid, p.notes }
							: new { p.url, p.name, p.author, @public = pub });
					}
				}
				return Results.Json(list, json);
			});

			app.MapPost("/lift/{version}/upload.php", async (HttpRequest req) =>
			{
				Dictionary<string, string> fields = new Dictionary<string, string>();
				string config = string.Empty, name = string.Empty;
				if (MediaTypeHeaderValue.TryParse(req.ContentType, out MediaTypeHeaderValue type) && type.Boundary.HasValue)
				{
					MultipartReader reader = new MultipartReader(HeaderUtilities.RemoveQuotes(type.Boundary).ToString(), req.Body);
					MultipartSection section;
					while ((section = await reader.ReadNextSectionAsync()) != null)
					{
						if (!ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out ContentDispositionHeaderValue d))
							continue;
						string field = HeaderUtilities.RemoveQuotes(d.Name).ToString();
						string value = await new StreamReader(section.Body, Encoding.UTF8).ReadToEndAsync();
						// The config is the file part named "file"; the plain field "file" is ignored.
						if (field == "file" && (d.FileName.HasValue || d.FileNameStar.HasValue))
						{
							config = value;
							name = !StringSegment.IsNullOrEmpty(d.FileNameStar) ? d.FileNameStar.ToString() : HeaderUtilities.RemoveQuotes(d.FileName).ToString();
						}
						else
							fields[field] = value;
					}
				}
				string Field(string key) => fields.TryGetValue(key, out string v) ? v : string.Empty;

				Plane plane;
				lock (planes)
				{
					plane = planes.Find(p => p.url == Field("url"));
					if (plane != null && plane.isPublic)
						return Results.Json(new { response = "FAIL" }, json);
					if (plane == null)
					{
						string url;
						do
							url = RandomNumberGenerator.GetString(Chars, 5);
						while (url == "12345" || planes.Exists(p => p.url == url));
						plane = new Plane { url = url, dbid = nextDbid++ };
						planes.Add(plane);
					}
					plane.config = config;
					plane.name = name;
					plane.author = Field("author");
					plane.notes = Field("comments");
					plane.isPublic = Field("publish") == "1";
				}
				return Results.Json(new { response = "OK", url = plane.url }, json);
			});

			app.MapGet("/lift/{version}/log_play.php", (HttpRequest req) =>
			{
				Console.WriteLine("play: " + req.Query["plane"]);
				return Results.Json(new { response = "OK" }, json);
			});

			return app;
		}

		/// <summary>Creates and starts the app on the given URL, e.g. "http://127.0.0.1:0" for a free port.</summary>
		public static WebApplication Start(string url)
		{
			WebApplication app = Create(["--urls", url]);
			app.Start();
			return app;
		}

		/// <summary>The address the started app is bound to, e.g. "http://127.0.0.1:41234".</summary>
		public static string Address(WebApplication app)
		{
			return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
		}
	}

	static class Program
	{
		static void Main(string[] args)
		{
			WebApplication app = PlaneServiceApp.Create(args);
			app.Start();
			Console.WriteLine("PlaneService listening on " + PlaneServiceApp.Address(app));
			app.WaitForShutdown();
		}
	}
}
