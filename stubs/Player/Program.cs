// Stand-in for Unity's player: dotnet run --project stubs/Player -- [--server HOST] [--data DIR] [--login DEVICE]; typed lines on standard input stand in for touches and the screen.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		string server = "127.0.0.1", data = Path.Combine(Path.GetTempPath(), "NinjaWarriorPlayer"), login = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
			if (args[i] == "--server") server = args[i + 1];
			else if (args[i] == "--data") data = args[i + 1];
			else if (args[i] == "--login") login = args[i + 1];
		EngineHost.PersistentDataPath = data;
		Scenes.Register(server, login);
		EngineHost.LoadFirstScene();

		var lines = new BlockingCollection<string>();
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
		while (true)
		{
			if (!lines.TryTake(out string line, TimeSpan.FromSeconds(EngineHost.FrameStep)))
			{
				if (lines.IsCompleted) return;
				EngineHost.Step();
				continue;
			}
			Console.WriteLine("> " + line);
			if (!Command(line.Trim())) return;
			EngineHost.Step();
		}
	}

	// runs one typed line; false on quit
	static bool Command(string line)
	{
		string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		// a tapped path is the rest of the line (object names may hold spaces)
		GameObject go = words.Length > 1 ? GameObject.Find(words[0] == "tap" ? line.Substring(4).Trim() : words[1]) : null;
		switch (words[0])
		{
			case "quit": return false;
			case "wait": EngineHost.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
			case "screen":
				foreach (UILabel label in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)).Cast<UILabel>().Where(l => l.enabled))
					Console.WriteLine(PathOf(label.transform) + ": " + label.text.Replace("\n", "\\n"));
				// the tutorial's pointing hand and arrow, where shown
				foreach (UISprite sprite in UnityEngine.Object.FindObjectsOfType(typeof(UISprite)).Cast<UISprite>().Where(s => s.enabled && PathOf(s.transform).StartsWith("NW_UI_TUTORIAL_")))
					if (!(sprite is UISlicedSprite)) Console.WriteLine(PathOf(sprite.transform) + ": (pointer)");
				break;
			case "alert": EtceteraAndroid.AnswerAlert(line.Substring(5).Trim()); break;
			case "tap" when words.Length == 1: Touch(Vector2.zero); break;
			case "swipe" when words.Length == 2 && swipes.ContainsKey(words[1]): Touch(swipes[words[1]]); break;
			// as NGUI's camera, a tap reaches no object whose collider is disabled (a hidden button)
			case "tap" when go != null && go.GetComponent<Collider>()?.enabled != false: UICamera.Tap(go); break;
			case "type" when go != null && words.Length == 3: UIInput.Type(go, words[2]); break;
			case "tap": case "type": Console.WriteLine("no active object " + (words.Length > 1 ? words[1] : "")); break;
			default: Console.WriteLine("commands: tap [PATH], swipe up|down|left|right, type PATH TEXT, wait SECONDS, screen, alert BUTTON, quit"); break;
		}
		return true;
	}

	static readonly System.Collections.Generic.Dictionary<string, Vector2> swipes = new System.Collections.Generic.Dictionary<string, Vector2>
	{
		{ "up", new Vector2(0, 200) }, { "down", new Vector2(0, -200) }, { "left", new Vector2(-200, 0) }, { "right", new Vector2(200, 0) },
	};

	// a finger on the middle of the screen, moved by that much and lifted, over the frames a swipe takes (none: a tap)
	static void Touch(Vector2 move)
	{
		Vector2 start = new Vector2(Screen.width / 2, Screen.height / 2);
		EngineHost.Touch(TouchPhase.Began, start);
		if (move != Vector2.zero) EngineHost.Touch(TouchPhase.Moved, start + move);
		EngineHost.Touch(TouchPhase.Ended, start + move);
	}

	static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }
}
