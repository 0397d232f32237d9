// The device stand-in's command lines (tap, press, move, release, key, wait, screen, quit; sfb PATH
// queues the file dialog's next answer, none when empty; push JSON opens a push notification with
// that additional data) and
// the `screen` printout of what a person would see.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class Commands
{
	/// <summary>Runs one command line and the frames after it; false ends the input.</summary>
	public static bool Run(string line, System.IO.TextWriter output)
	{
		if (line.Length == 0 || line.StartsWith("#"))
			return true;
		string[] words = line.Split(' ', 2);
		string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
		switch (words[0])
		{
			case "quit":
				return false;
			case "tap":
				var target = FindByPath(arg);
				if (target == null)
					output.WriteLine("no active object at " + arg);
				else
					Device.Tap(target);
				break;
			case "press": Device.Press(Point(arg)); break;
			case "move": Device.Move(Point(arg)); break;
			case "release": Device.Release(Point(arg)); break;
			case "key": Device.Key((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
			case "wait":
				Engine.Run(Mathf.Max(1, Mathf.RoundToInt(float.Parse(arg, CultureInfo.InvariantCulture) * 60f)));
				return true;
			case "screen": Screen(output); return true;
			case "push":
				var data = UnityEngine.Purchasing.MiniJson.JsonDecode(arg) as Dictionary<string, object>;
				OneSignal.Open(new OSNotificationOpenedResult { notification = new OSNotification { payload = new OSNotificationPayload { additionalData = data } } });
				break;
			case "sfb": SFB.StandaloneFileBrowser.NextPaths.Enqueue(arg.Length == 0 ? new string[0] : new[] { arg }); return true;
			default: output.WriteLine("unknown command " + words[0]); return true;
		}
		Engine.Run(2);
		return true;
	}

	static Vector2 Point(string arg)
	{
		var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		return new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
	}

	/// <summary>The active object whose path from its root ends with the given path.</summary>
	public static GameObject FindByPath(string path)
	{
		return UnityEngine.Object.FindObjectsOfType<Transform>()
			.Where(t => t.gameObject.activeInHierarchy && ("/" + PathOf(t)).EndsWith("/" + path))
			.OrderBy(t => PathOf(t).Length)
			.Select(t => t.gameObject).FirstOrDefault();
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	/// <summary>Prints each shown panel and popup with its visible texts and buttons (a toggle's chosen one marked), each active sprite and each drawn IMGUI control.</summary>
	public static void Screen(System.IO.TextWriter output)
	{
		output.WriteLine("== screen at {0:0.00} s", Time.time);
		foreach (var element in UnityEngine.Object.FindObjectsOfType<UIBase.UIElement>().Where(e => e.IsShow).OrderBy(e => e.transform.GetSiblingIndex()))
		{
			output.WriteLine("{0} {1}", element is BasePopup ? "popup" : "panel", PathOf(element.transform));
			foreach (var text in element.GetComponentsInChildren<TMP_Text>().Where(t => !string.IsNullOrEmpty(t.text)))
				output.WriteLine("  text {0}: {1}", text.name, text.text.Replace("\n", " "));
			foreach (var button in element.GetComponentsInChildren<Button>().Where(b => b.interactable))
				output.WriteLine("  button {0}{1}", PathOf(button.transform), button.GetComponent<Toggleble>() is Toggleble toggle && toggle.IsActive ? " (chosen)" : "");
		}
		var camera = Camera.main;
		foreach (var sprite in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().Where(s => s.enabled && s.sprite != null))
		{
			Vector3 p = camera != null ? camera.WorldToScreenPoint(sprite.transform.position) : sprite.transform.position;
			output.WriteLine("sprite {0} ({1}) at {2:0} {3:0}", sprite.name, sprite.sprite.name, p.x, p.y);
		}
		foreach (var control in GUI.Drawn)
			output.WriteLine("gui {0}", control.ToString().Replace("\n", " "));
	}
}
