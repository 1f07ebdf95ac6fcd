/*
 * Exercises UpdateEngine against an UpdateServer run in-process on a loopback port, serving a temp
 * folder with two installers and a changelog. Through IClassFixture, the fixture starts once for
 * the test class and deletes its folder when the class finishes, but xUnit builds a new
 * UpdateEngineTests, and so a new engine, for each test. The truncated download test answers from
 * a raw TcpListener instead of the server. The no-server test reserves a port and frees it so that
 * nothing listens there.
 */
using DriveWorksEZ.Updater;
using Microsoft.AspNetCore.Builder;
using Peltebex.Web.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DriveWorksEZ.Tests
{
	/// <summary>
	/// Starts the update server stand-in on 127.0.0.1 over a folder with two installers.
	/// </summary>
	public sealed class UpdateServerFixture : IAsyncLifetime
	{
		public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;
		/// <summary>
		/// A repeating 0 to 255 byte pattern, so the byte-for-byte comparison after download
		/// catches missing, extra or reordered data.
		/// </summary>
		public byte[] Newest { get; } = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
		public string Url { get; private set; }
		private WebApplication server;

		public async Task InitializeAsync()
		{
			File.WriteAllBytes(Path.Combine(Folder, "1.1.0.exe"), new byte[10]);
			File.WriteAllBytes(Path.Combine(Folder, "1.2.0.exe"), Newest);
			File.WriteAllText(Path.Combine(Folder, "1.2.0.txt"), "Faster compile.");
			// Port 0 lets the OS choose a free port, so the real address is read from Urls only
			// after StartAsync has bound it.
			server = UpdateServer.Program.Create(new[] { "--urls", "http://127.0.0.1:0", "--installers", Folder, "--Logging:LogLevel:Default", "Warning" });
			await server.StartAsync();
			Url = server.Urls.First();
		}

		public async Task DisposeAsync()
		{
			await server.DisposeAsync();
			Directory.Delete(Folder, true);
		}
	}

	public class UpdateEngineTests : IClassFixture<UpdateServerFixture>
	{
		private readonly UpdateServerFixture server;
		private readonly UpdateEngine engine;

		public UpdateEngineTests(UpdateServerFixture server)
		{
			this.server = server;
			engine = new UpdateEngine(server.Url);
		}

		/// <summary>
		/// Only the version varies; every call gets a new Guid, so separate requests never share
		/// one.
		/// </summary>
		private static UpdateRequest Request(string version) => new UpdateRequest(version, 7, "en-US", Guid.NewGuid());

		[Fact]
		public async Task CheckFindsNewerVersionOnlyForOlderOne()
		{
			UpdateInformation old = await engine.CheckForUpdateAsync(Request("1.1.0"));
			Assert.True(old.IsUpdateAvailable);
			Assert.Equal("1.2.0", old.LatestVersion);
			Assert.Equal("Faster compile.", old.ChangeLog);
			// Asking with the latest version itself reports no update.
			Assert.False((await engine.CheckForUpdateAsync(Request("1.2.0"))).IsUpdateAvailable);
		}

		[Fact]
		public async Task DownloadReportsProgressAndKeepsServedBytes()
		{
			List<double> percents = new List<double>();
			// The handler stays with this test because the engine is rebuilt for every test.
			engine.DownloadProgressUpdated += (sender, e) => percents.Add(e.Percent);
			DownloadInformation information = await engine.GetDownloadInformationAsync(Request("1.1.0"));

			Assert.Equal(UpdateDownloadResult.Downloaded, await engine.DownloadInstallerAsync(information));
			Assert.Equal(100, percents.Last());
			Assert.Equal(server.Newest, File.ReadAllBytes(information.TempInstallerPath));
			// The installer lands outside the fixture folder, so the test removes it itself.
			File.Delete(information.TempInstallerPath);
		}

		[Fact]
		public async Task DownloadShortOfAnnouncedLengthIsMismatchAndDeleted()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Task serve = Task.Run(async () =>
			{
				using TcpClient client = await listener.AcceptTcpClientAsync();
				NetworkStream stream = client.GetStream();
				StreamReader request = new StreamReader(stream);
				// Reads request header lines until the blank line that ends them, and only then
				// replies.
				while ((await request.ReadLineAsync()).Length > 0)
				{
				}
				// Announces 100 bytes but sends 40, then the client is disposed, closing the
				// connection early.
				await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100\r\n\r\n" + new string('x', 40)));
			});
			// A Guid in the file name keeps the existence check below from finding a leftover
			// file.
			DownloadInformation information = new DownloadInformation("cut-" + Guid.NewGuid() + ".exe", $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");

			Assert.Equal(UpdateDownloadResult.Mismatch, await engine.DownloadInstallerAsync(information));
			Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), information.FileName)));
			await serve;
			listener.Stop();
		}

		[Fact]
		public async Task VerifyRecordsGuidOnce()
		{
			UpdateRequest request = Request("1.1.0");
			Assert.True(await engine.VerifyDownloadAsync(request));
			// Verifying the same Guid a second time returns false.
			Assert.False(await engine.VerifyDownloadAsync(request));
		}

		[Fact]
		public async Task CheckWithoutServerFails()
		{
			// Binding to port 0 and stopping yields a port with nothing listening, so the check
			// fails and returns null.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Assert.Null(await new UpdateEngine($"http://127.0.0.1:{port}/").CheckForUpdateAsync(Request("1.1.0")));
		}
	}
}
