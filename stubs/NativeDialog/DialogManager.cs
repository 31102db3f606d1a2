// Stand-in for the device's native dialog plug-in: prints each dialog with its buttons; the typed
// `dialog yes|no|ok` command answers the one on top.
using System;
using System.Collections.Generic;
using UnityEngine;

public class DialogManager
{
	static DialogManager instance;
	public static DialogManager Instance { get { return instance ?? (instance = new DialogManager()); } }

	static readonly List<KeyValuePair<int, Action<bool>>> open = new List<KeyValuePair<int, Action<bool>>>();
	static int lastId;
	string decide = "YES", cancel = "NO", close = "OK";

	public void SetLabel(string decide, string cancel, string close)
	{
		this.decide = decide;
		this.cancel = cancel;
		this.close = close;
	}

	public int ShowSelectDialog(string msg, Action<bool> del) { return Show(msg, "[" + decide + " / " + cancel + "]", del); }
	public int ShowSubmitDialog(string msg, Action<bool> del) { return Show(msg, "[" + close + "]", del); }

	int Show(string msg, string buttons, Action<bool> del)
	{
		Player.Print("dialog: " + msg + " " + buttons);
		open.Add(new KeyValuePair<int, Action<bool>>(++lastId, del));
		return lastId;
	}

	// yes and ok press the first button, no the cancel button.
	internal static void Answer(string word)
	{
		if (open.Count == 0) throw new InvalidOperationException("no dialog is open");
		KeyValuePair<int, Action<bool>> top = open[open.Count - 1];
		open.RemoveAt(open.Count - 1);
		top.Value?.Invoke(word != "no");
	}

	internal static void Reset() { open.Clear(); }
}
