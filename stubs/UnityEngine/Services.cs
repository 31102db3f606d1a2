// Stand-in for the Unity engine (UnityEngine): Application, PlayerPrefs (kept for real in a file
// under GAME_DATA_DIR) and WWW/WWWForm (real HTTP, run in the background).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath { get { return Player.dataDir; } }
		public static void LoadLevel(string name) { Player.Load(name, false); }
		public static void LoadLevelAdditive(string name) { Player.Load(name, true); }
		/// <summary>
		/// Unity opens the address in the device's browser; this stub only prints it.
		/// </summary>
		public static void OpenURL(string url) { Player.Print("open url: " + url); }
		public static void Quit() { Player.quit = true; }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Player.dataDir, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null || loadedFrom != FilePath)
				{
					values = new Dictionary<string, object>();
					loadedFrom = FilePath;
					if (File.Exists(FilePath))
						foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
							values[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : (object)p.Value.GetString();
				}
				return values;
			}
		}

		internal static void Reset() { values = null; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }

		public static void Save()
		{
			if (values == null) return;
			Directory.CreateDirectory(Player.dataDir);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
		}
	}

	public class WWWForm
	{
		readonly List<string> fields = new List<string>();
		public void AddField(string fieldName, string value) { fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? "")); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); } }
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });
		internal static readonly List<WWW> pending = new List<WWW>();

		readonly Task task;
		byte[] body;
		string failure;
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			task = Task.Run(() => Fetch(url, postData, headers));
			pending.Add(this);
		}

		async Task Fetch(string url, byte[] postData, Hashtable sendHeaders)
		{
			try
			{
				if (url.StartsWith("file://"))
				{
					body = File.ReadAllBytes(url.Substring("file://".Length));
					return;
				}
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
				}
				if (sendHeaders != null)
					foreach (DictionaryEntry h in sendHeaders)
						request.Headers.TryAddWithoutValidation(h.Key.ToString(), h.Value.ToString());
				using HttpResponseMessage response = await client.SendAsync(request);
				body = await response.Content.ReadAsByteArrayAsync();
				foreach (var h in response.Headers.Concat(response.Content.Headers))
					headers[h.Key] = string.Join("; ", h.Value);
				if (!response.IsSuccessStatusCode)
					failure = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				failure = e.GetBaseException().Message;
			}
		}

		// Real I/O: a look at isDone gives the request a moment, as a device's frame would.
		public bool isDone
		{
			get
			{
				// Unity's isDone only reports progress; here each look may block for up to 5
				// milliseconds.
				if (!task.IsCompleted) task.Wait(5);
				return task.IsCompleted;
			}
		}

		internal void WaitDone() { task.Wait(TimeSpan.FromSeconds(60)); }

		public string error { get { return isDone ? failure : null; } }
		public byte[] bytes { get { return isDone ? body ?? new byte[0] : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Dictionary<string, string> responseHeaders { get { return isDone ? headers : new Dictionary<string, string>(); } }
		/// <summary>
		/// Always a new clip named "audio", whatever the body holds, unlike Unity, which decodes
		/// the downloaded audio.
		/// </summary>
		public AudioClip audioClip { get { return new AudioClip { name = "audio" }; } }
		/// <summary>
		/// Does nothing, unlike Unity, which aborts the request and frees it.
		/// </summary>
		public void Dispose() { }
	}
}
