/*
 * Drives the Loading scene, which downloads game images, routes a new or saved player and handles
 * maintenance, update and server errors. Tests either let Begin run it through or load it without
 * waiting and step up to 2000 frames themselves, reading labels as they go. ServerWithErrors
 * starts a local HTTP server that serves the JSON files under Play's serverRoot and answers 500
 * with an HTML page for any other path, so image downloads and a removed login answer fail.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LoadingTests
	{
		[Fact]
		public void NewPlayerDownloadsEverythingWithTheBarTo100AndGoesToFirstTimeTop()
		{
			using (Play play = new Play())
			{
				List<string> percents = new List<string>();
				Player.Load("Loading", false);
				// The 2000-frame cap ends a stuck load so the assert below fails instead of
				// hanging.
				for (int frames = 0; Player.scene != "FirstTimeTop" && frames < 2000; frames++)
				{
					Player.Frame();
					string p = play.Label("percent");
					// Only changes are kept, so each shown percentage appears once, in order.
					if (!string.IsNullOrEmpty(p) && (percents.Count == 0 || percents[percents.Count - 1] != p)) percents.Add(p);
				}
				Assert.Equal("FirstTimeTop", Player.scene);
				// The bar moves through the six phases: cards, zako, boss, background, sound, treasure.
				string[] ends = { "20%", "40%", "60%", "80%", "90%", "100%" };
				// Filtering to the six phase ends must keep them in this order.
				Assert.Equal(ends, percents.Where(ends.Contains));
				// More than 12 distinct values and a first value under 10% show the bar moving in
				// small steps.
				Assert.True(percents.Count > 12 && int.Parse(percents[0].TrimEnd('%')) < 10);
				Assert.Equal("100%", percents.Last());
				foreach (string key in new[] { "MCardThumb1", "MZakoImage3", "MBossImage2", "MBackgroundImage1", "MSoundImage5", "MTreasuerThumb2zokusei3num2" })
					Assert.True(File.Exists(PlayerPrefs.GetString(key)), key);

				// A second start downloads nothing again.
				int before = play.Output.Split('\n').Count(l => l.Contains("/api/img/"));
				play.Begin("Loading");
				Assert.Equal(before, play.Output.Split('\n').Count(l => l.Contains("/api/img/")));
				Assert.Equal("FirstTimeTop", Player.scene);
			}
		}

		[Fact]
		public void ASavedPlayerIsRoutedByElementAndLoggedIn()
		{
			using (Play play = new Play())
			{
				// A saved id with no zokusei goes to ZokuseiSetting with no login_update.
				PlayerPrefs.SetString("muser_id", "101");
				play.Begin("Loading");
				Assert.Equal("ZokuseiSetting", Player.scene);
				Assert.DoesNotContain("MUsers/login_update", play.Output);

				PlayerPrefs.SetString("muser_zokusei", "1");
				play.Begin("Loading");
				Assert.Contains("server: POST /api/MUsers/login_update", play.Output);
				Assert.Contains("== scene MyPage", play.Output);
				Assert.Equal("テスト勇者", PlayerPrefs.GetString("muser_nickname"));
			}
		}

		[Fact]
		public void MaintenanceAndUpdateOpenTheirPageAndQuit()
		{
			using (Play play = new Play((name, json) => name == "Parameters/get" ? json.Replace("\"MAINTENANCE\": \"0\"", "\"MAINTENANCE\": \"1\"") : json))
			{
				play.Begin("Loading");
				Assert.Equal("Maintenance", Player.scene);
				// Maintenance is caught before the card data is fetched.
				Assert.DoesNotContain("MCards/get", play.Output);
				play.Do("call butttonClick");
				Assert.Contains("open url: https://social.example/official_account", play.Output);
				Assert.True(Player.quit);

				PlayerPrefs.SetString("ANDROID_URL", "market://details?id=game.example");
				// quit is reset so the update page's own exit can be seen.
				Player.quit = false;
				play.Begin("Update");
				Assert.Equal("Update", Player.scene);
				play.Do("call butttonClick");
				Assert.Contains("open url: market://details?id=game.example", play.Output);
				Assert.True(Player.quit);
			}
		}

		[Fact]
		public void AFailedLoginSaysSoAndAnErrorSendsBackToZokuseiSetting()
		{
			using (Play play = new Play((name, json) => name == "MUsers/login_update" ? "{\"error\": {\"code\": \"1\"}, \"data\": null}" : json))
			{
				PlayerPrefs.SetString("muser_id", "101");
				PlayerPrefs.SetString("muser_zokusei", "1");
				play.Begin("Loading");
				Assert.Contains("dialog: エラーが発生しました、初めからやり直してください", play.Output);
				play.Do("dialog ok");
				Assert.Equal("ZokuseiSetting", Player.scene);
			}
		}

		// A server that answers the game's data files and an error page for anything else.
		static HttpListener ServerWithErrors(Play play, out string api)
		{
			// Port 0 lets the system pick a free port; the probe is stopped at once so
			// HttpListener can take that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			api = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			HttpListener server = new HttpListener();
			server.Prefixes.Add(api);
			server.Start();
			Task.Run(async () =>
			{
				while (server.IsListening)
				{
					HttpListenerContext c = await server.GetContextAsync();
					// Substring(5) drops "/api/", so /api/MUsers/login_update maps to
					// MUsers/login_update.json under serverRoot.
					string file = Path.Combine(play.serverRoot, c.Request.Url.AbsolutePath.Substring(5) + ".json");
					if (!File.Exists(file)) c.Response.StatusCode = 500;
					byte[] body = File.Exists(file) ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes("<html>Internal Server Error</html>");
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			});
			// The listener's prefix is the root, while the address handed back ends in api/ for
			// the game.
			api += "api/";
			return server;
		}

		[Fact]
		public void MissingImagesEndEachPhaseAndAFailedLoginSaysSoAndOkTriesAgain()
		{
			using (Play play = new Play())
			{
				PlayerPrefs.SetString("muser_id", "101");
				PlayerPrefs.SetString("muser_zokusei", "1");
				// The real API URL and login answer are kept so both can be restored after the
				// failing server.
				string api = Const.API_URL, login = Path.Combine(play.serverRoot, "MUsers", "login_update.json"), answer = File.ReadAllText(login);
				// With the file gone, the login call gets the 500 page.
				File.Delete(login);
				// Const.API_URL is overwritten through the out argument, and disposing the
				// listener stops it once the frames end.
				using (ServerWithErrors(play, out Const.API_URL))
				{
					Player.Load("Loading", false);
					for (int frames = 0; !play.Output.Contains("dialog:") && frames < 2000; frames++) Player.Frame();
				}
				Assert.Equal("100%", play.Label("percent"));
				// A failed download leaves the image path empty, yet the bar still reaches 100%.
				Assert.Equal("", PlayerPrefs.GetString("MCardThumb1"));
				Assert.Contains("dialog: 通信に失敗しました、もう一度やり直してください", play.Output);
				Assert.DoesNotContain("error:", play.Output);
				File.WriteAllText(login, answer);
				Const.API_URL = api;
				// With the file and URL restored, OK retries the login and reaches MyPage.
				play.Do("dialog ok");
				Assert.Equal("MyPage", Player.scene);
			}
		}
	}
}
