// Stand-in for NGUI, the game's UI kit: the widgets hold what the scripts give them (text, values,
// sprites); buttons and toggles run their EventDelegates; tweens land on their end value at once, then run onFinished.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public float alpha = 1;
	public int depth;
}

public class UILabel : UIWidget { public string text = ""; }
public class UI2DSprite : UIWidget { public Sprite sprite2D; }
public class UISprite : UIWidget { public string spriteName = ""; }
public class UIAtlas : MonoBehaviour { }
public class UIInput : MonoBehaviour { public string value = ""; }
public class UISlider : MonoBehaviour { public float value = 1; }

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public string value = "";
}

public class UIGrid : MonoBehaviour
{
	public void Reposition() { }
}

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public bool isEnabled = true;
}

public class UIToggle : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool state;
	static UIToggle current;

	// A change of value runs onChange, as a tap on the box does; as in NGUI, not a change made
	// while an onChange runs.
	public bool value
	{
		get { return state; }
		set
		{
			if (state == value) return;
			state = value;
			if (current != null) return;
			current = this;
			try { EventDelegate.Execute(onChange); } finally { current = null; }
		}
	}
}

// A method of a behaviour, called with the objects set in its parameters.
public class EventDelegate
{
	public class Parameter { public Object obj; }

	public MonoBehaviour target;
	public string methodName;
	public Parameter[] parameters;

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		this.target = target;
		this.methodName = methodName;
		parameters = new Parameter[Method.GetParameters().Length];
		for (int i = 0; i < parameters.Length; i++) parameters[i] = new Parameter();
	}

	MethodInfo Method
	{
		get { return target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); }
	}

	public void Execute()
	{
		object[] args = new object[parameters.Length];
		for (int i = 0; i < args.Length; i++) args[i] = parameters[i].obj;
		Method.Invoke(target, args);
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray()) if (d.target) d.Execute();
	}
}

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject child = (GameObject)Object.Instantiate(prefab);
		child.transform.SetParent(parent.transform);
		return child;
	}
}

public class UITweener : Behaviour
{
	public enum Style { Once, Loop, PingPong }
	public Style style;
	public float delay;
	public float duration = 1;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public void Play() { PlayForward(); }
	public void PlayForward() { Apply(); EventDelegate.Execute(onFinished); }
	protected virtual void Apply() { }
}

public class TweenPosition : UITweener
{
	public Vector3 from, to, value;

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition tween = go.GetComponent<TweenPosition>();
		tween.from = go.transform.localPosition;
		tween.to = pos;
		tween.duration = duration;
		tween.PlayForward();
		return tween;
	}

	protected override void Apply() { value = to; transform.localPosition = to; }
}

public class TweenScale : UITweener
{
	public Vector3 from, to = new Vector3(1, 1, 1);
	protected override void Apply() { transform.localScale = to; }
}

public class TweenAlpha : UITweener
{
	public float from = 1, to = 1;
	protected override void Apply() { GetComponent<UIWidget>().alpha = to; }
}
