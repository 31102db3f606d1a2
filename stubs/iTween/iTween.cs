// Stand-in for iTween: moves and fades an object after its delay and time (game time), then
// lands on the end value.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, go =>
		{
			Vector3 p = go.transform.position;
			// Only x and y are read; real iTween's MoveTo also takes z, easing and callbacks such
			// as oncomplete, which are ignored here.
			if (args.ContainsKey("x")) p.x = Number(args, "x");
			if (args.ContainsKey("y")) p.y = Number(args, "y");
			go.transform.position = p;
		});
	}

	public static void FadeTo(GameObject target, Hashtable args)
	{
		Launch(target, args, go =>
		{
			SpriteRenderer r = go.GetComponent<SpriteRenderer>();
			Color c = r.color;
			c.a = Number(args, "a");
			r.color = c;
		});
	}

	static float Number(Hashtable args, string key)
	{
		return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : 0;
	}

	static void Launch(GameObject target, Hashtable args, Action<GameObject> apply)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.StartCoroutine(tween.Run(Number(args, "delay") + Number(args, "time"), apply));
	}

	IEnumerator Run(float seconds, Action<GameObject> apply)
	{
		yield return new WaitForSeconds(seconds);
		apply(gameObject);
		Destroy(this);
	}
}
