// Stand-in for the Unity engine (UnityEngine): value types, assets, components with no behaviour of
// their own (camera, audio, physics, sprites) and the small static services the scripts call.
// They hold what they are given; nothing is drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 up { get { return new Vector2(0, 1); } }
		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public static Vector2 operator -(Vector2 v) { return new Vector2(-v.x, -v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
		public override string ToString() { return "(" + x + ", " + y + ")"; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b) : this(r, g, b, 1) { }
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color black { get { return new Color(0, 0, 0); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
		public static Color red { get { return new Color(1, 0, 0); } }
		public static Color white { get { return new Color(1, 1, 1); } }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public static class Mathf
	{
		public static float Clamp01(float value) { return value < 0 ? 0 : value > 1 ? 1 : value; }
	}

	public static class Random
	{
		internal static System.Random source = new System.Random();
		public static float Range(float min, float max) { return min + (float)source.NextDouble() * (max - min); }
		// As in Unity, the upper bound of the whole-number range is left out.
		public static int Range(int min, int max) { return max <= min ? min : source.Next(min, max); }
	}

	public static class Time
	{
		public const float step = 1f / 30f;
		/// <summary>
		/// This is always one fixed step of 1/30 s. In Unity it is the measured time of the last
		/// frame.
		/// </summary>
		public static float deltaTime { get { return step; } }
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static int frameCount { get { return Player.frame; } }
	}

	public static class Screen
	{
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; }

	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}

	public static class Debug
	{
		public static void Log(object message) { Player.Print("log: " + message); }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch { public TouchPhase phase; }

	// A tap is the typed `touch` command: the mouse button is down for one frame.
	public static class Input
	{
		internal static bool down;
		internal static GameObject touched;
		public static Vector3 mousePosition { get { return new Vector3(0, 0, 0); } }
		/// <summary>
		/// There are never any touches, unlike Unity on a device. Taps arrive only as the mouse
		/// button.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { return new Touch { phase = TouchPhase.Began }; }
		public static bool GetMouseButtonDown(int button) { return down && button == 0; }
	}

	public class Collider2D : Behaviour { }

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	// What lies under the tap is the object named in the `touch` command.
	public static class Physics2D
	{
		public static Collider2D OverlapPoint(Vector2 point)
		{
			return Input.touched != null ? Input.touched.GetComponent<Collider2D>() : null;
		}
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			return new RaycastHit2D { collider = OverlapPoint(origin) };
		}
	}

	public class Rigidbody2D : Component
	{
		public Vector2 force;
		public void AddForce(Vector2 f) { force = new Vector2(force.x + f.x, force.y + f.y); }
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2 }
	public enum DepthTextureMode { None = 0 }
	public enum RenderingPath { VertexLit = 0 }

	public class Camera : Behaviour
	{
		public CameraClearFlags clearFlags;
		public Color backgroundColor;
		public DepthTextureMode depthTextureMode;
		public Rect rect;
		public RenderingPath renderingPath;
		public bool useOcclusionCulling;
		public float depth, farClipPlane, fieldOfView, nearClipPlane;
		public int cullingMask;
		public static Camera main { get { return GameObject.Find("Main Camera").GetComponent<Camera>(); } }
		/// <summary>
		/// The point comes back unchanged. Unity projects screen pixels into world space.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}

	public class AudioClip : Object { }
	public enum AudioRolloffMode { Logarithmic, Linear }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public AudioRolloffMode rolloffMode;
		public bool loop;
		public float volume = 1;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
	}

	public class RuntimeAnimatorController : Object { }

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public string state;
		public void Play(string stateName) { state = stateName; }
	}

	public class Renderer : Component { public int sortingOrder; }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public enum FilterMode { Point, Bilinear }
	public enum TextureFormat { ARGB4444 = 2 }

	public class Texture : Object { public FilterMode filterMode; }

	public class Texture2D : Texture
	{
		public int width, height;
		public byte[] data;
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; }
		/// <summary>
		/// Any non-null bytes are accepted. Unity returns false when the data is not a PNG or JPG
		/// image.
		/// </summary>
		public bool LoadImage(byte[] data) { this.data = data; return data != null; }
		public void Compress(bool highQuality) { }
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, name = "texture" };
		}
	}

	// In place of the built assets: a prefab is an empty object named after its path, a sprite is
	// blank, and any other asset is a plain object of that name.
	public static class Resources
	{
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path) { return new Object { name = path }; }
		/// <summary>
		/// This never returns null. Unity gives null for a path with no asset.
		/// </summary>
		public static Object Load(string path, Type type)
		{
			if (type == typeof(Sprite)) return new Sprite { name = path };
			if (type != typeof(GameObject)) return Load(path);
			if (!prefabs.TryGetValue(path, out GameObject prefab) || prefab.destroyed)
				prefabs[path] = prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1), true);
			return prefab;
		}
	}

	// The device's Java side is not here; SystemInfo never names Android, so these are not reached.
	public class AndroidJavaObject
	{
		public T Call<T>(string methodName, params object[] args) { throw new NotSupportedException("no Android runtime"); }
		public T Get<T>(string fieldName) { throw new NotSupportedException("no Android runtime"); }
		public T GetStatic<T>(string fieldName) { throw new NotSupportedException("no Android runtime"); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }
	}
}
