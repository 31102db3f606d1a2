// Stand-in for the Unity player (the host program): loads the game's scenes, runs their frames and
// coroutines, and takes typed commands in place of taps. It is the program's entry point.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Player
	{
		// Scenes whose script is not of the scene's own name.
		static readonly Dictionary<string, string> sceneScripts = new Dictionary<string, string> {
			{ "Update", "UpdateScene" }, { "Battle", "UserBattleTop" },
			{ "DataTransferMenu", "DataTransferInformations" }, { "DataTransferInformation", "DataTransferInformations" },
			{ "AboutSikin", "Riyoukiyaku" }, { "TokuteiShoutorihiki", "Riyoukiyaku" },
		};
		// Scripts that fill the header's labels: their scenes hold the header (Common) too.
		static readonly HashSet<string> headerScripts = new HashSet<string> {
			"CardAndTreasure", "Friend", "GachaMenu", "MyPage", "Other", "Quest", "Shop", "StageList",
			"StatusDivide", "UserBattleSelectTreasure", "UserBattleTop",
		};

		public static string dataDir;
		public static TextWriter output = Console.Out;
		public static string scene;
		internal static int frame;
		static double clock;
		internal static bool quit;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly HashSet<string> madeNames = new HashSet<string>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> doomed = new List<Object>();
		static readonly List<KeyValuePair<string, bool>> loads = new List<KeyValuePair<string, bool>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static HashSet<MonoBehaviour> earlier = new HashSet<MonoBehaviour>();

		public static int Main(string[] args)
		{
			string data = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
			string api = Environment.GetEnvironmentVariable("GAME_API_URL");
			if (string.IsNullOrEmpty(api))
				api = GameServer.Server.Start(null, Console.Out);
			Boot(string.IsNullOrEmpty(data) ? "playerdata" : data, api, Console.Out);
			Begin(args.Length > 0 ? args[0] : "Loading");
			string line;
			while (!quit && (line = Console.In.ReadLine()) != null)
				Command(line);
			Stop();
			return 0;
		}

		// Resets the player: no objects, the given data folder and server.
		public static void Boot(string dataFolder, string apiUrl, TextWriter writer)
		{
			foreach (GameObject go in objects.ToList()) DestroyNow(go);
			objects.Clear(); madeNames.Clear(); behaviours.Clear(); coroutines.Clear();
			doomed.Clear(); loads.Clear(); WWW.pending.Clear(); DialogManager.Reset();
			dataDir = Path.GetFullPath(dataFolder);
			Directory.CreateDirectory(dataDir);
			PlayerPrefs.Reset();
			Const.API_URL = apiUrl.EndsWith("/") ? apiUrl : apiUrl + "/";
			output = writer;
			quit = false;
			scene = null;
			frame = 0;
			clock = 0;
		}

		public static void Begin(string firstScene)
		{
			Load(firstScene, false);
			Settle();
		}

		public static void Stop() { PlayerPrefs.Save(); }

		internal static void Print(string line)
		{
			output.WriteLine(line);
			output.Flush();
		}

		static void PrintError(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Print("error: " + e);
		}

		// ---------------------------------------------------------------- objects

		internal static void Register(GameObject go)
		{
			objects.Add(go);
			madeNames.Add(go.name);
		}

		static IEnumerable<GameObject> Live { get { return objects.Where(o => !o.destroyed); } }

		internal static GameObject FindObject(string name)
		{
			foreach (GameObject go in Live)
				if (go.name == name && go.activeInHierarchy) return go;
			if (madeNames.Contains(name) || Live.Any(go => go.name == name)) return null;
			return new GameObject(name);
		}

		internal static void Added(MonoBehaviour mb, bool fromScene)
		{
			behaviours.Add(mb);
			if (!fromScene && mb.gameObject.activeInHierarchy) Awake(mb);
		}

		internal static void Activated(GameObject go)
		{
			foreach (Component c in go.components.ToList())
				if (c is MonoBehaviour mb && !mb.awoken && behaviours.Contains(mb)) Awake(mb);
			foreach (Transform child in go.transform.children.ToList()) if (child.gameObject.active) Activated(child.gameObject);
		}

		static void Awake(MonoBehaviour mb)
		{
			mb.awoken = true;
			Send(mb, "Awake");
		}

		static void Send(MonoBehaviour mb, string message)
		{
			MethodInfo m = FindMethod(mb.GetType(), message, 0);
			if (m == null) return;
			try
			{
				object result = m.Invoke(mb, null);
				if (result is IEnumerator e) StartCoroutine(mb, e);
			}
			catch (Exception e) { PrintError(e); }
		}

		internal static MethodInfo FindMethod(Type type, string name, int arguments)
		{
			string key = type.FullName + "." + name + "/" + arguments;
			if (!methods.TryGetValue(key, out MethodInfo found))
			{
				for (Type t = type; t != null && found == null; t = t.BaseType)
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && (arguments < 0 || m.GetParameters().Length == arguments));
				methods[key] = found;
			}
			return found;
		}

		internal static void Destroy(Object obj)
		{
			if (!ReferenceEquals(obj, null)) doomed.Add(obj);
		}

		static void DestroyNow(Object obj)
		{
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
				foreach (Component c in go.components) c.destroyed = true;
				go.destroyed = true;
				go.transform.parentTransform?.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (obj is Component c)
			{
				c.destroyed = true;
				c.gameObject?.components.Remove(c);
			}
			else if (!ReferenceEquals(obj, null)) obj.destroyed = true;
		}

		// A copy of an object with its components and children; references inside the copied
		// hierarchy point at the copy, as Unity's Instantiate does.
		internal static Object Clone(Object original)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				copy.name = original.name;
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<MonoBehaviour> made = new List<MonoBehaviour>();
			GameObject clone = CloneTree(source, null, map, made);
			foreach (KeyValuePair<object, object> pair in map.ToList())
				if (pair.Key is Component from && !(from is Transform))
					CopyFields(from, pair.Value, from.GetType(), map);
			foreach (MonoBehaviour mb in made) Added(mb, false);
			return original is GameObject ? clone : (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<MonoBehaviour> made)
		{
			GameObject go = new GameObject(source.name);
			go.active = source.active;
			go.transform.SetParent(parent);
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localScale = source.transform.localScale;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				go.components.Add(copy);
				map[c] = copy;
				if (copy is MonoBehaviour mb) made.Add(mb);
			}
			foreach (Transform child in source.transform.children)
				if (child.Alive) CloneTree(child.gameObject, go.transform, map, made);
			return go;
		}

		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(to, CopyValue(f.GetValue(from), map));
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value is Delegate || value.GetType().IsValueType) return value;
			if (map.TryGetValue(value, out object mapped)) return mapped;
			if (value is Object) return value;
			if (value is Array array)
			{
				Array copy = (Array)array.Clone();
				map[value] = copy;
				for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				map[value] = copy;
				foreach (object item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			if (value is IEnumerable) return value;
			object clone = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType());
			map[value] = clone;
			CopyFields(value, clone, value.GetType(), map);
			return clone;
		}

		// ---------------------------------------------------------------- scenes

		internal static void Load(string name, bool additive)
		{
			loads.Add(new KeyValuePair<string, bool>(name, additive));
		}

		static void LoadNow(string name, bool additive)
		{
			string script = sceneScripts.TryGetValue(name, out string s) ? s : name;
			Type type = script.Length == 0 ? null : typeof(Player).Assembly.GetType(script);
			if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type))
			{
				Print("error: scene " + name + " has no script");
				return;
			}
			if (!additive)
			{
				foreach (GameObject go in objects.ToList())
					if (!go.destroyed && !go.transform.root.gameObject.kept) DestroyNow(go);
				madeNames.Clear();
				foreach (GameObject go in Live) madeNames.Add(go.name);
				earlier = new HashSet<MonoBehaviour>(behaviours);
				scene = name;
			}
			Print("== scene " + name);
			List<MonoBehaviour> made = new List<MonoBehaviour>();
			foreach (Type t in headerScripts.Contains(script) ? new[] { type, typeof(Common) } : new[] { type })
			{
				GameObject holder = new GameObject(t.Name);
				MonoBehaviour mb = (MonoBehaviour)holder.Add(t, true);
				made.Add(mb);
			}
			foreach (MonoBehaviour mb in made) Link(mb);
			foreach (MonoBehaviour mb in made) if (mb.gameObject.activeInHierarchy && !mb.awoken) Awake(mb);
		}

		// Fields the scene would have set: public or [SerializeField] Unity objects, by the field's name.
		static void Link(MonoBehaviour mb)
		{
			for (Type t = mb.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!typeof(Object).IsAssignableFrom(f.FieldType) || f.GetValue(mb) != null) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					GameObject go = FindObject(f.Name);
					if (go == null) continue;
					if (f.FieldType == typeof(GameObject)) f.SetValue(mb, go);
					else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(mb, go.GetComponent(f.FieldType));
				}
		}

		// ---------------------------------------------------------------- frames

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { routine = routine, owner = owner };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutine(MonoBehaviour owner, string method)
		{
			foreach (Coroutine c in coroutines)
				if ((object)c.owner == owner && c.method == method) c.done = true;
		}

		static void Step(Coroutine c)
		{
			try
			{
				if (!c.routine.MoveNext()) { c.done = true; return; }
			}
			catch (Exception e)
			{
				PrintError(e);
				c.done = true;
				return;
			}
			object y = c.routine.Current;
			c.waitingOn = y;
			if (y is WaitForSeconds w) c.resumeTime = (float)(clock + w.seconds);
			else if (y is IEnumerator nested) c.waitingOn = StartCoroutine(c.owner, nested);
			else c.resumeFrame = frame + 1;
		}

		static bool Ready(Coroutine c)
		{
			switch (c.waitingOn)
			{
				case WaitForSeconds _: return clock >= c.resumeTime - 1e-6;
				case WWW w: return w.isDone;
				case Coroutine k: return k.done;
				default: return frame >= c.resumeFrame;
			}
		}

		static bool Running(MonoBehaviour mb) { return mb && mb.enabled && mb.gameObject.activeInHierarchy; }

		public static void Frame()
		{
			foreach (WWW w in WWW.pending) w.WaitDone();
			WWW.pending.Clear();
			frame++;
			clock += Time.step;
			foreach (MonoBehaviour mb in behaviours.ToList())
				if (mb.awoken && !mb.started && Running(mb)) { mb.started = true; Send(mb, "Start"); }
			foreach (MonoBehaviour mb in behaviours.ToList())
				if (mb.started && Running(mb)) Send(mb, "Update");
			foreach (Coroutine c in coroutines.ToList())
			{
				if (!c.done && !c.owner) c.done = true;
				if (!c.done && Ready(c)) Step(c);
			}
			coroutines.RemoveAll(c => c.done);
			Input.down = false;
			Input.touched = null;
			while (doomed.Count > 0)
			{
				Object o = doomed[0];
				doomed.RemoveAt(0);
				DestroyNow(o);
			}
			while (loads.Count > 0 && !quit)
			{
				KeyValuePair<string, bool> load = loads[0];
				loads.RemoveAt(0);
				LoadNow(load.Key, load.Value);
			}
			behaviours.RemoveAll(mb => !mb);
			coroutines.RemoveAll(c => !c.owner);
		}

		static bool Busy()
		{
			return loads.Count > 0 || doomed.Count > 0 || WWW.pending.Count > 0
				|| behaviours.Any(mb => mb.awoken && !mb.started && Running(mb))
				|| coroutines.Any(c => !c.done && (c.waitingOn is WaitForSeconds || c.waitingOn is WWW));
		}

		// Runs frames until nothing waits on a request, a timer or a scene load (two minutes of game time at most).
		public static void Settle()
		{
			double until = clock + 120;
			int first = frame;
			while (!quit && clock < until && (frame - first < 2 || Busy())) Frame();
		}

		// ---------------------------------------------------------------- commands

		static List<GameObject> Shown()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject root in Live.Where(o => o.transform.parentTransform == null).ToList()) Walk(root, list);
			return list;
		}

		static void Walk(GameObject go, List<GameObject> list)
		{
			if (!go.activeInHierarchy || go.destroyed) return;
			list.Add(go);
			foreach (Transform child in go.transform.children) Walk(child.gameObject, list);
		}

		static string PathOf(GameObject go)
		{
			Transform p = go.transform.parentTransform;
			return p == null ? go.name : PathOf(p.gameObject) + "/" + go.name;
		}

		// An object by its name or the end of its path; "#2" picks the second of that name.
		public static GameObject Lookup(string path)
		{
			int index = 1;
			int hash = path.LastIndexOf('#');
			if (hash > 0 && int.TryParse(path.Substring(hash + 1), out index)) path = path.Substring(0, hash);
			else index = 1;
			List<GameObject> found = Shown().Where(go => { string p = PathOf(go); return p == path || p.EndsWith("/" + path); }).ToList();
			return index >= 1 && index <= found.Count ? found[index - 1] : null;
		}

		public static void Command(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return;
			string[] words = line.Split(' ', 2);
			string verb = words[0];
			string rest = words.Length > 1 ? words[1].Trim() : "";
			try
			{
				if (!Do(verb, rest)) Print("unknown command: " + line);
			}
			catch (Exception e) { PrintError(e); }
			Settle();
		}

		static bool Do(string verb, string rest)
		{
			switch (verb)
			{
				case "show": Show(); return true;
				case "call": Call(rest); return true;
				case "scene": Load(rest, false); return true;
				case "quit": quit = true; return true;
				case "wait":
					double until = clock + double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture);
					while (!quit && clock < until) Frame();
					return true;
				case "touch":
					Input.down = true;
					Input.touched = rest.Length > 0 ? Lookup(rest) ?? FindObject(rest) : null;
					Frame();
					return true;
				case "dialog": DialogManager.Answer(rest); return true;
			}
			// The object's name may hold spaces: the first prefix that names an object on the screen.
			string[] parts = rest.Split(' ', 2);
			for (int at = rest.IndexOf(' '); verb != "click" && at > 0; at = rest.IndexOf(' ', at + 1))
				if (Lookup(rest.Substring(0, at)) != null) { parts = new[] { rest.Substring(0, at), rest.Substring(at + 1) }; break; }
			string value = parts.Length > 1 ? parts[1] : "";
			switch (verb)
			{
				case "click":
					UIButton button = Target(rest).GetComponent<UIButton>();
					if (button.onClick == null || button.onClick.Count == 0) Print("nothing happens: " + rest + " has no click");
					EventDelegate.Execute(button.onClick);
					return true;
				case "input": Target(parts[0]).GetComponent<UIInput>().value = value; return true;
				case "select": Target(parts[0]).GetComponent<UIPopupList>().value = value; return true;
				case "toggle": Target(parts[0]).GetComponent<UIToggle>().value = value == "on"; return true;
			}
			return false;
		}

		static GameObject Target(string path)
		{
			GameObject go = Lookup(path) ?? FindObject(path);
			if (go == null) throw new ArgumentException("no active object " + path);
			return go;
		}

		static void Call(string rest)
		{
			string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			string name = words[0];
			// The scene's own behaviours first (one kept from an earlier scene has no button here), and a
			// method taking exactly the given arguments before one taking more.
			foreach (bool exact in new[] { true, false })
			foreach (MonoBehaviour mb in behaviours.OrderBy(b => earlier.Contains(b)).ToList())
			{
				if (!Running(mb)) continue;
				MethodInfo m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault(x => x.Name == name && x.DeclaringType.Assembly == typeof(Player).Assembly
						&& x.DeclaringType.Namespace == null && (exact ? x.GetParameters().Length == words.Length - 1 : x.GetParameters().Length >= words.Length - 1));
				if (m == null) continue;
				ParameterInfo[] ps = m.GetParameters();
				object[] args = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++)
					args[i] = i + 1 < words.Length ? Convert(words[i + 1], ps[i].ParameterType) : (ps[i].HasDefaultValue ? ps[i].DefaultValue : null);
				object result = m.Invoke(mb, args);
				if (result is IEnumerator e) StartCoroutine(mb, e);
				return;
			}
			Print("no behaviour on the screen has " + name);
		}

		static object Convert(string word, Type type)
		{
			if (type == typeof(GameObject) || type == typeof(Object)) return Target(word);
			if (typeof(Component).IsAssignableFrom(type)) return Target(word).GetComponent(type);
			return System.Convert.ChangeType(word, type, System.Globalization.CultureInfo.InvariantCulture);
		}

		static void Show()
		{
			Print("scene: " + scene);
			Dictionary<string, int> seen = new Dictionary<string, int>();
			foreach (GameObject go in Shown())
			{
				string path = PathOf(go);
				seen[path] = seen.TryGetValue(path, out int n) ? n + 1 : 1;
				string line = "  " + path + (seen[path] > 1 ? "#" + seen[path] : "");
				foreach (Component c in go.components)
				{
					if (c.destroyed) continue;
					switch (c)
					{
						case UILabel l: line += " label=\"" + l.text + "\""; break;
						case UIInput i: line += " input=\"" + i.value + "\""; break;
						case UIPopupList p: line += " popup=\"" + p.value + "\""; break;
						case UIToggle t: line += " toggle=" + (t.value ? "on" : "off"); break;
						case UISprite s: line += " sprite=" + s.spriteName; break;
						case UI2DSprite s2: if (s2.sprite2D != null) line += " sprite=" + s2.sprite2D.name; break;
						case SpriteRenderer r: if (r.sprite != null) line += " sprite=" + r.sprite.name; break;
						case UIButton b: if (b.onClick != null && b.onClick.Count > 0) line += " [click]"; break;
						case UISlider sl: line += " slider=" + sl.value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture); break;
					}
				}
				Print(line);
			}
		}
	}
}
