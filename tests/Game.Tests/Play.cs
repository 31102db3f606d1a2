using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// One game as a player runs it: the server stand-in, the player, a fresh data folder.
	public class Play : IDisposable
	{
		public readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		public readonly StringWriter output = new StringWriter();
		public readonly string serverRoot;

		// edit changes the server's answers for this game only: (controller/action, json text) -> new text.
		public Play(Func<string, string, string> edit = null)
		{
			serverRoot = Path.Combine(dataDir, "api");
			string source = GameServer.Server.DefaultRoot();
			foreach (string file in Directory.GetFiles(source, "*.json", SearchOption.AllDirectories))
			{
				string name = Path.GetRelativePath(source, file);
				string target = Path.Combine(serverRoot, name);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				string text = File.ReadAllText(file);
				File.WriteAllText(target, edit == null ? text : edit(name.Replace('\\', '/').Replace(".json", ""), text));
			}
			string api = GameServer.Server.Start(serverRoot, output);
			Player.Boot(dataDir, api, output);
		}

		public string Output { get { return output.ToString(); } }

		public Play Begin(string scene) { Player.Begin(scene); return this; }

		// Player 101 as login leaves him: the server's profile saved by the game's own MUser, stamina
		// full; then the given muser_ fields in place of the server's.
		public Play LoggedIn(params (string key, string value)[] fields)
		{
			var answer = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(serverRoot, "MUsers/login_update.json")));
			MUser.SaveMUser(MUser.SetParams(MUser.createNew(), (Dictionary<string, object>)((Dictionary<string, object>)answer["data"])["MUser"]));
			foreach (var (key, value) in fields) PlayerPrefs.SetString("muser_" + key, value);
			PlayerPrefs.SetString("NOW_HP", PlayerPrefs.GetString("muser_hp"));
			return this;
		}

		public Play Do(params string[] commands)
		{
			foreach (string c in commands) Player.Command(c);
			return this;
		}

		public string Label(string path) { return Player.Lookup(path)?.GetComponent<UILabel>().text; }

		public void Dispose()
		{
			Player.Stop();
			try { Directory.Delete(dataDir, true); } catch (IOException) { }
		}
	}
}
