// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour
// and Transform, as the game's scripts use them. The player (Player.cs) keeps the objects and runs them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, NotEditable = 8 }

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class Object
	{
		internal bool destroyed;
		string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public HideFlags hideFlags { get; set; }

		internal virtual bool Alive { get { return !destroyed; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || !o.Alive; }

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		public static Object Instantiate(Object original) { return Player.Clone(original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Player.Clone(original);
			GameObject go = copy as GameObject ?? (copy as Component)?.gameObject;
			if (go != null) go.transform.position = position;
			return copy;
		}
		public static void Destroy(Object obj) { Player.Destroy(obj); }
		public static void DestroyObject(Object obj) { Player.Destroy(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Only a root object is kept, as in Unity; a child goes with its scene.
			if (go != null && go.transform.parentTransform == null) go.kept = true;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool kept;
		internal bool asset;
		readonly Transform ownTransform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			this.asset = asset;
			ownTransform = new Transform();
			ownTransform.gameObject = this;
			components.Add(ownTransform);
			if (!asset) Player.Register(this);
		}

		public Transform transform { get { return ownTransform; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { return active && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			active = value;
			if (!was && activeInHierarchy) Player.Activated(this);
		}

		internal Component Find(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		// In place of the scene's components: a component that the object lacks is added.
		public Component GetComponent(Type type) { return Find(type) ?? Add(type); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T AddComponent<T>() where T : Component { return (T)Add(typeof(T)); }

		internal Component Add(Type type, bool fromScene = false)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb && !asset) Player.Added(mb, fromScene);
			return c;
		}

		// The active object of that name; one never made in the loaded scenes is made empty.
		public static GameObject Find(string name) { return Player.FindObject(name); }
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		internal override bool Alive { get { return !destroyed && gameObject != null && !gameObject.destroyed; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool done;
		internal object waitingOn;
		internal string method;
		internal int resumeFrame;
		internal float resumeTime;
	}

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Player.StartCoroutine(this, routine); }

		// By name: private and void methods too; a void method simply runs.
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Player.FindMethod(GetType(), methodName, 0);
			object result = m.Invoke(this, null);
			if (!(result is IEnumerator e)) return new Coroutine { done = true };
			Coroutine c = StartCoroutine(e);
			c.method = methodName;
			return c;
		}

		// Stops the coroutines this behaviour started by that method name.
		public void StopCoroutine(string methodName) { Player.StopCoroutine(this, methodName); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		internal readonly HashSet<string> madeChildNames = new HashSet<string>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

		internal void SetParent(Transform parent)
		{
			parentTransform?.children.Remove(this);
			parentTransform = parent;
			if (parent != null)
			{
				parent.children.Add(this);
				parent.madeChildNames.Add(gameObject.name);
			}
		}

		public Transform Find(string name) { return FindChild(name); }

		// A child of that name, active or not; one never made under this object is made empty.
		public Transform FindChild(string name)
		{
			Transform at = this;
			foreach (string part in name.Split('/'))
			{
				Transform found = at.children.Find(c => c.Alive && c.gameObject.name == part);
				if (found == null)
				{
					if (at.madeChildNames.Contains(part)) return null;
					GameObject made = new GameObject(part, gameObject.asset);
					made.transform.SetParent(at);
					found = made.transform;
				}
				at = found;
			}
			return at;
		}

		public IEnumerator GetEnumerator() { return children.FindAll(c => c.Alive).GetEnumerator(); }
	}

	public class RectTransform : Transform { }
}
