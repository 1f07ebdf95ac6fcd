// Stand-in for the maker's update web server: serves the update routes from a folder of installers.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Peltebex.Web.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UpdateServer
{
	/// <summary>
	/// Installers are named by their version (e.g. 2.1.0.exe), each with its change log beside it (2.1.0.txt).
	/// The folder is the setting "installers" (--installers &lt;folder&gt;).
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args) => Create(args).Run();

		public static WebApplication Create(string[] args)
		{
			WebApplication app = WebApplication.Create(args);
			string folder = app.Configuration["installers"];
			string prefix = "/" + UpdateRoutes.ROUTE_PREFIX + "/";
			Func<Dictionary<string, Version>> scan = () => Directory.GetFiles(folder)
				.Select(Path.GetFileName)
				.Where(name => Path.GetExtension(name) != ".txt" && Version.TryParse(Path.GetFileNameWithoutExtension(name), out _))
				.ToDictionary(name => name, name => Version.Parse(Path.GetFileNameWithoutExtension(name)));
			Lazy<Dictionary<string, Version>> installers = new Lazy<Dictionary<string, Version>>(scan);
			ConcurrentDictionary<Guid, string> verified = new ConcurrentDictionary<Guid, string>();
			Func<KeyValuePair<string, Version>> newest = () => installers.Value.MaxBy(installer => installer.Value);

			app.MapPost(prefix + UpdateRoutes.CHECK_FOR_UPDATE, (UpdateRequest request) =>
			{
				KeyValuePair<string, Version> installer = newest();
				if (installer.Key == null || installer.Value <= Version.Parse(request.CurrentVersion))
				{
					return new UpdateInformation();
				}
				string changeLog = Path.Combine(folder, installer.Value + ".txt");
				return new UpdateInformation(true, installer.Value.ToString(), File.Exists(changeLog) ? File.ReadAllText(changeLog) : null);
			});
			app.MapPost(prefix + UpdateRoutes.GET_DOWNLOAD_INFORMATION, (UpdateRequest request, HttpRequest http) =>
			{
				string name = newest().Key;
				return name == null ? Results.NotFound() : Results.Ok(new DownloadInformation(name, $"{http.Scheme}://{http.Host}{prefix}{UpdateRoutes.GET_DOWNLOAD_INFORMATION}/{Uri.EscapeDataString(name)}"));
			});
			app.MapGet(prefix + UpdateRoutes.GET_DOWNLOAD_INFORMATION + "/{name}", (string name) =>
				installers.Value.ContainsKey(name) ? Results.File(Path.Combine(folder, name), "application/octet-stream", name) : Results.NotFound());
			app.MapPost(prefix + UpdateRoutes.VERIFY_DOWNLOAD, (UpdateRequest request) => verified.TryAdd(request.Guid, request.CurrentVersion));
			app.MapPost(prefix + UpdateRoutes.RESET_CACHE, () =>
			{
				installers = new Lazy<Dictionary<string, Version>>(scan);
				verified.Clear();
			});
			return app;
		}
	}
}
