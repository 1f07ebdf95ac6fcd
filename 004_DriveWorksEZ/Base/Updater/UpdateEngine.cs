/*
 * Talks to the update web server through one HttpClient whose base address is given at
 * construction. The check, download-information and verify calls all go through PostAsync, which
 * posts the request as JSON under the route prefix and reads a JSON answer, or yields default when
 * the HTTP call fails. DownloadInstallerAsync streams the installer from the address
 * GetDownloadInformationAsync returned into the temp folder. It raises DownloadProgressUpdated for
 * each chunk and keeps the file only when its size matches the announced length.
 */
using DriveWorksEZ.Base;
using Peltebex.Web.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace DriveWorksEZ.Updater
{
	/// <summary>
	/// Checks the update web server for a newer version, downloads its installer and confirms the download.
	/// </summary>
	public class UpdateEngine : IUpdateEngine
	{
		private readonly HttpClient client;

		public event EventHandler<DownloadProgressEventArgs> DownloadProgressUpdated;

		public UpdateEngine() : this("http://127.0.0.1:5080/")
		{
		}

		public UpdateEngine(string serverUrl)
		{
			client = new HttpClient { BaseAddress = new Uri(serverUrl) };
		}

		public Task<UpdateInformation> CheckForUpdateAsync(UpdateRequest request) => PostAsync<UpdateInformation>(UpdateRoutes.CHECK_FOR_UPDATE, request);

		public Task<DownloadInformation> GetDownloadInformationAsync(UpdateRequest request) => PostAsync<DownloadInformation>(UpdateRoutes.GET_DOWNLOAD_INFORMATION, request);

		public Task<bool> VerifyDownloadAsync(UpdateRequest request) => PostAsync<bool>(UpdateRoutes.VERIFY_DOWNLOAD, request);

		public async Task<UpdateDownloadResult> DownloadInstallerAsync(DownloadInformation information)
		{
			HttpResponseMessage response;
			try
			{
				// Completing on the headers lets the body be read as it arrives, so progress can
				// be raised chunk by chunk.
				response = await client.GetAsync(information.DownloadUrl, HttpCompletionOption.ResponseHeadersRead);
				response.EnsureSuccessStatusCode();
			}
			catch (HttpRequestException)
			{
				return UpdateDownloadResult.Failed;
			}

			string path = Path.Combine(Path.GetTempPath(), information.FileName);
			// With no Content-Length the length is -1, which received never equals, so such a
			// download always ends as Mismatch.
			long length = response.Content.Headers.ContentLength ?? -1;
			long received = 0;
			Stopwatch watch = Stopwatch.StartNew();
			using (response)
			using (Stream source = await response.Content.ReadAsStreamAsync())
			using (FileStream target = File.Create(path))
			{
				byte[] buffer = new byte[81920];
				int count;
				try
				{
					while ((count = await source.ReadAsync(buffer)) > 0)
					{
						await target.WriteAsync(buffer.AsMemory(0, count));
						received += count;
						// Example: 40960 of 81920 bytes after 2 s gives 50% at 20.0 KB/s.
						DownloadProgressUpdated?.Invoke(this, new DownloadProgressEventArgs(100.0 * received / length, received / watch.Elapsed.TotalSeconds));
					}
				}
				catch (IOException)
				{
					// A connection cut off early leaves the file short; the length check below tells it.
				}
			}

			// A file longer than announced is deleted in the same way.
			if (received != length)
			{
				File.Delete(path);
				return UpdateDownloadResult.Mismatch;
			}
			information.TempInstallerPath = path;
			return UpdateDownloadResult.Downloaded;
		}

		/// <summary>
		/// Posts the request to the route and reads the answer; default when the call fails.
		/// </summary>
		private async Task<T> PostAsync<T>(string route, UpdateRequest request)
		{
			try
			{
				HttpResponseMessage response = await client.PostAsJsonAsync(UpdateRoutes.ROUTE_PREFIX + "/" + route, request);
				response.EnsureSuccessStatusCode();
				return await response.Content.ReadFromJsonAsync<T>();
			}
			catch (HttpRequestException)
			{
				// The default is false for VerifyDownloadAsync and null for a reference-type
				// answer.
				return default;
			}
		}
	}
}
