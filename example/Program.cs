using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The player: does what the Unity player does for the game. It sets the screen and the data
/// folder, builds the main scene, runs frames and delivers the input lines it reads.
/// Usage: Player [PERSISTENT_DIR] [INPUT_FILE]   (input from standard input when no file is named)
/// Input lines: tap X Y | drag X1 Y1 X2 Y2 [FRAMES] | pinch X Y FROM TO [FRAMES] | pan X1 Y1 X2 Y2 [FRAMES] |
/// wheel X Y AMOUNT | key NAME |
/// type TEXT | wait SECONDS | screen | open URL | quit. Screen coordinates are pixels, y up.
/// </summary>
public static class Program {
	public const int FramesPerSecond = 30;

	public static int Main(string[] args) {
		string persistent = args.Length > 0 ? args[0] : "persistent";
		TextReader input = args.Length > 1 ? new StreamReader(args[1]) : Console.In;
		Start(persistent);
		string line;
		while (!Application.isQuitRequested && (line = input.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			if (!Command(line)) break;
		}
		Stop();
		// The process ends with the player, whatever threads the game left running.
		Environment.Exit(0);
		return 0;
	}

	/// <summary>Sets the screen and the data folder, builds the scene and runs its first second.</summary>
	public static void Start(string persistent) {
		Screen.width = 1024;
		Screen.height = 768;
		Screen.dpi = 96;
		Directory.CreateDirectory(persistent);
		Application.persistentDataPath = Path.GetFullPath(persistent);
		Resources.RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		// The system language is the operating system's, as LANG gives it (German for de_DE...).
		SystemLanguage language;
		if (Enum.TryParse(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "iv" ? "English"
				: new CultureInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).EnglishName, out language))
			Application.systemLanguage = language;
		// Web pages the game opens go to the system's browser.
		Application.RegisterUrlHandler("http", Browser.Open);
		Scene.Build();
		Frames(FramesPerSecond);
	}

	public static void Stop() {
		PlayerLoop.SendApplicationQuit();
	}

	static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
	static long framesRun;

	/// <summary>Runs frames at the player's pace, 30 a second, so that game time keeps up with the
	/// real time the game's web requests take.</summary>
	public static void Frames(int count) {
		for (int i = 0; i < count && !Application.isQuitRequested; i++) {
			string url;
			while (Browser.ForApp.TryDequeue(out url)) Application.OpenURL(url);
			PlayerLoop.RunFrame();
			long due = ++framesRun * 1000 / FramesPerSecond - clock.ElapsedMilliseconds;
			if (due > 0) System.Threading.Thread.Sleep((int)due);
		}
	}

	/// <summary>Carries out one input line; false ends the run.</summary>
	public static bool Command(string line) {
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (w[0]) {
		case "tap":
			Tap(F(w[1]), F(w[2]));
			break;
		case "drag":
			Drag(F(w[1]), F(w[2]), F(w[3]), F(w[4]), w.Length > 5 ? int.Parse(w[5]) : 10);
			break;
		case "pinch":
			Pinch(F(w[1]), F(w[2]), F(w[3]), F(w[4]), w.Length > 5 ? int.Parse(w[5]) : 10);
			break;
		case "pan":
			Pan(F(w[1]), F(w[2]), F(w[3]), F(w[4]), w.Length > 5 ? int.Parse(w[5]) : 10);
			break;
		case "wheel":
			Input.SetMouse(new Vector2(F(w[1]), F(w[2])), false);
			Input.SetScroll(F(w[3]));
			Frames(1);
			Input.SetScroll(0);
			Frames(10);
			break;
		case "key":
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
			Frames(2);
			break;
		case "type":
			Input.SetInputString(line.Substring(line.IndexOf(' ') + 1));
			Frames(2);
			break;
		case "wait":
			Frames((int)(F(w[1]) * FramesPerSecond));
			break;
		case "screen":
			Console.Write(ScreenReport.Describe());
			break;
		case "open":
			Application.OpenURL(w[1]);
			Frames(2);
			break;
		case "quit":
			return false;
		default:
			Console.WriteLine("unknown input: " + line);
			break;
		}
		return !Application.isQuitRequested;
	}

	static float F(string s) {
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static Touch MakeTouch(int finger, Vector2 position, TouchPhase phase) {
		Touch t = new Touch();
		t.fingerId = finger;
		t.position = position;
		t.deltaTime = 1f / FramesPerSecond;
		t.phase = phase;
		return t;
	}

	/// <summary>One finger down and up on the same point, then a few frames to settle.</summary>
	public static void Tap(float x, float y) {
		Vector2 p = new Vector2(x, y);
		Input.SetMouse(p, true);
		Input.SetTouches(MakeTouch(0, p, TouchPhase.Began));
		Frames(1);
		Input.SetMouse(p, false);
		Input.SetTouches(MakeTouch(0, p, TouchPhase.Ended));
		// uGUI answers the click on release, through the event system.
		Scene.UIClick(p);
		Frames(1);
		Input.SetTouches();
		Frames(10);
	}

	/// <summary>One finger from (x1,y1) to (x2,y2) over the given number of frames.</summary>
	public static void Drag(float x1, float y1, float x2, float y2, int frames) {
		Vector2 a = new Vector2(x1, y1), b = new Vector2(x2, y2);
		Input.SetMouse(a, true);
		Input.SetTouches(MakeTouch(0, a, TouchPhase.Began));
		Frames(1);
		for (int i = 1; i <= frames; i++) {
			Vector2 p = Vector2.Lerp(a, b, (float)i / frames);
			Input.SetMouse(p, true);
			Input.SetTouches(MakeTouch(0, p, TouchPhase.Moved));
			Frames(1);
		}
		Input.SetMouse(b, false);
		Input.SetTouches(MakeTouch(0, b, TouchPhase.Ended));
		Frames(1);
		Input.SetTouches();
		Frames(10);
	}

	/// <summary>Two fingers side by side, 100 pixels apart, moved together from one point to another.</summary>
	public static void Pan(float x1, float y1, float x2, float y2, int frames) {
		Vector2 half = new Vector2(50, 0), a = new Vector2(x1, y1), b = new Vector2(x2, y2);
		Input.SetTouches(MakeTouch(0, a - half, TouchPhase.Began), MakeTouch(1, a + half, TouchPhase.Began));
		Frames(1);
		for (int i = 1; i <= frames; i++) {
			Vector2 p = Vector2.Lerp(a, b, (float)i / frames);
			Input.SetTouches(MakeTouch(0, p - half, TouchPhase.Moved), MakeTouch(1, p + half, TouchPhase.Moved));
			Frames(1);
		}
		Input.SetTouches(MakeTouch(0, b - half, TouchPhase.Ended), MakeTouch(1, b + half, TouchPhase.Ended));
		Frames(1);
		Input.SetTouches();
		Frames(10);
	}

	/// <summary>Two fingers about (x,y), their distance going from one value to another.</summary>
	public static void Pinch(float x, float y, float from, float to, int frames) {
		Vector2 c = new Vector2(x, y);
		Vector2[] last = { c - new Vector2(from / 2, 0), c + new Vector2(from / 2, 0) };
		Input.SetTouches(MakeTouch(0, last[0], TouchPhase.Began), MakeTouch(1, last[1], TouchPhase.Began));
		Frames(1);
		for (int i = 1; i <= frames; i++) {
			float d = Mathf.Lerp(from, to, (float)i / frames) / 2;
			Vector2 p0 = c - new Vector2(d, 0), p1 = c + new Vector2(d, 0);
			Input.SetTouches(MakeTouch(0, p0, TouchPhase.Moved), MakeTouch(1, p1, TouchPhase.Moved));
			last[0] = p0;
			last[1] = p1;
			Frames(1);
		}
		Input.SetTouches(MakeTouch(0, last[0], TouchPhase.Ended), MakeTouch(1, last[1], TouchPhase.Ended));
		Frames(1);
		Input.SetTouches();
		Frames(10);
	}
}
