// The start program: plays the engine and the device. It builds each scene the scripts load,
// runs the engine stand-in's frame loop, and reads typed commands that stand in for the device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
	const int WaitLimit = 20000;

	public static int Main (string[] args)
	{
		Start ();
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine ()) != null) {
			if (!Execute (line)) {
				Console.WriteLine ("? " + line);
			}
		}
		return 0;
	}

	// Sets the engine's scene hand-off and opens the menu on its first page.
	public static void Start ()
	{
		Engine.SceneBuilder = BuildScene;
		Engine.LoadScene ("SplashGUI");
		Settle (true);
	}

	public static void BuildScene (string scene)
	{
		if (scene == "SplashGUI") {
			MenuScene.Build ();
		} else if (scene == "Transition") {
			MenuScene.BuildTransition ();
		} else if (scene.EndsWith ("LowQuality")) {
			BattleScene.Build (scene);
		} else {
			Debug.LogError ("No scene named " + scene);
		}
	}

	// Runs one typed command; false when it is not understood or its object is not on screen.
	public static bool Execute (string line)
	{
		string[] words = line.Trim ().Split (new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words [0].StartsWith ("#")) {
			return true;
		}
		Console.WriteLine ("> " + line.Trim ());
		string rest = words.Length > 1 ? line.Trim ().Substring (words [0].Length).Trim () : "";
		switch (words [0]) {
		case "tap":
			return Settle (UICamera.Tap (Find (rest)));
		case "doubletap":
			return Settle (UICamera.DoubleTap (Find (rest)));
		case "type": {
			GameObject go = Find (words [1]);
			UIInput input = go == null ? null : go.GetComponent<UIInput> ();
			if (input == null) {
				return false;
			}
			input.value = words.Length > 2 ? rest.Substring (words [1].Length).Trim () : "";
			return Settle (true);
		}
		case "slide": {
			GameObject go = Find (words [1]);
			UISlider slider = go == null ? null : go.GetComponent<UISlider> ();
			if (slider == null) {
				return false;
			}
			slider.value = Number (words [2]);
			return Settle (true);
		}
		case "click":
			Click (new Vector3 (Number (words [1]), Number (words [2]), 0), 1);
			return true;
		case "doubleclick":
			Click (new Vector3 (Number (words [1]), Number (words [2]), 0), 2);
			return true;
		case "ground":
			Click (Ground (Number (words [1]), Number (words [2])), 1);
			return true;
		case "drag":
			Drag (new Vector3 (Number (words [1]), Number (words [2]), 0), new Vector3 (Number (words [3]), Number (words [4]), 0), 2);
			return true;
		case "dragground":
			Drag (Ground (Number (words [1]), Number (words [2])), Ground (Number (words [3]), Number (words [4])), 1);
			return true;
		case "pinch":
			Pinch (Number (words [1]));
			return true;
		case "twist":
			Twist (Number (words [1]));
			return true;
		case "doubleground":
			Click (Ground (Number (words [1]), Number (words [2])), 2);
			return true;
		case "key":
			KeyCode key = (KeyCode)Enum.Parse (typeof(KeyCode), words [1]);
			Engine.SetKey (key, true);
			Engine.Frame ();
			Engine.SetKey (key, false);
			return Settle (true);
		case "keyboard":
			return Settle (Engine.SubmitKeyboard (rest));
		case "wait":
			Wait (words [1]);
			return true;
		case "until":
			return Until (rest);
		case "show":
			Show ();
			return true;
		case "quit":
			Engine.QuitRequested = true;
			return true;
		}
		return false;
	}

	static float Number (string word)
	{
		return float.Parse (word, CultureInfo.InvariantCulture);
	}

	// An object by name or "A/B/C" path, among the active ones on screen.
	static GameObject Find (string name)
	{
		GameObject go = GameObject.Find (name);
		if (go == null || !OnScreen (go)) {
			Console.WriteLine ("(no active object " + name + " on screen)");
			return null;
		}
		return go;
	}

	// The menu slides the pages it does not show off screen, to x = -4 or 4.
	static bool OnScreen (GameObject go)
	{
		return SplashGUIGlobals.Instance == null || Math.Abs (go.transform.position.x) < 2;
	}

	// Frames until two in a row find the menu up and done sliding, and no scene it loads still on the way.
	static bool Settle (bool delivered)
	{
		for (int i = 0, calm = 0; i < WaitLimit && calm < 2 && !Engine.QuitRequested; i++) {
			Engine.Frame ();
			bool busy = SplashGUIGlobals.Instance != null && (SplashGUIGlobals.Instance.IsTransitioning || !SplashGUIGlobals.Instance.HasInitialized) || Application.loadedLevelName == "Transition";
			calm = busy ? 0 : calm + 1;
		}
		return delivered;
	}

	// A tap (or two) of the finger and the mouse at a screen point.
	static void Click (Vector3 point, int count)
	{
		for (int i = 0; i < count; i++) {
			Engine.SetMousePosition (point.x, point.y);
			Engine.SetTouches (new Vector2 (point.x, point.y));
			Engine.SetMouseButton (0, true);
			Engine.Frame ();
			Engine.SetMouseButton (0, false);
			Engine.SetTouches ();
			Engine.Frame ();
		}
	}

	static void Drag (Vector3 from, Vector3 to, int touches)
	{
		const int steps = 10;
		Engine.SetMousePosition (from.x, from.y);
		Engine.SetMouseButton (0, true);
		for (int i = 0; i <= steps; i++) {
			Vector3 p = from + (to - from) * ((float)i / steps);
			Engine.SetMousePosition (p.x, p.y);
			Engine.SetTouches (Enumerable.Range (0, touches).Select (t => new Vector2 (p.x + 40 * t, p.y)).ToArray ());
			Engine.Frame ();
		}
		Engine.SetMouseButton (0, false);
		Engine.SetTouches ();
		Engine.Frame ();
	}

	// Two fingers that move apart (factor above 1) or together, about the screen's centre.
	static void Pinch (float factor)
	{
		const int steps = 10;
		Vector2 centre = new Vector2 (Screen.width / 2, Screen.height / 2);
		for (int i = 0; i <= steps; i++) {
			float half = 100 * (1 + (factor - 1) * i / steps);
			Engine.SetTouches (centre - new Vector2 (half, 0), centre + new Vector2 (half, 0));
			Engine.Frame ();
		}
		Engine.SetTouches ();
		Engine.Frame ();
	}

	// Two fingers that turn about the screen's centre by the given degrees (anticlockwise on the screen).
	static void Twist (float degrees)
	{
		const int steps = 10;
		Vector2 centre = new Vector2 (Screen.width / 2, Screen.height / 2);
		for (int i = 0; i <= steps; i++) {
			double a = degrees * Math.PI / 180 * i / steps;
			Vector2 arm = new Vector2 ((float)(100 * Math.Cos (a)), (float)(100 * Math.Sin (a)));
			Engine.SetTouches (centre - arm, centre + arm);
			Engine.Frame ();
		}
		Engine.SetTouches ();
		Engine.Frame ();
	}

	// The screen point where the ground at (x, z) is seen.
	static Vector3 Ground (float x, float z)
	{
		Terrain terrain = UnityEngine.Object.FindObjectsOfType (typeof(Terrain)).OfType<Terrain> ().FirstOrDefault ();
		float y = terrain == null ? 0 : terrain.SampleHeight (new Vector3 (x, 0, z));
		return Camera.main.WorldToScreenPoint (new Vector3 (x, y, z));
	}

	// "wait 30" frames, or "wait 2.5s" seconds of game time.
	static void Wait (string amount)
	{
		int frames = amount.EndsWith ("s") ? (int)Math.Ceiling (Number (amount.TrimEnd ('s')) / Time.deltaTime) : (int)Number (amount);
		for (int i = 0; i < frames && !Engine.QuitRequested; i++) {
			Engine.Frame ();
		}
	}

	// Runs frames until the screen shows the given text (a label or the battle phase).
	static bool Until (string text)
	{
		for (int i = 0; i < WaitLimit && !Engine.QuitRequested; i++) {
			if (ScreenLines ().Any (s => s.Contains (text))) {
				return Settle (true);
			}
			Engine.Frame ();
			// Online, the other side plays in real time: each frame waits a moment for it.
			if (Globals.Instance.ConnectionType != CombatMissionCommon.ConnectionType.None) {
				System.Threading.Thread.Sleep (1);
			}
		}
		Console.WriteLine ("(never shown: " + text + ")");
		return false;
	}

	// What the screen would show: the scene, the menu page or the battle phase, the visible labels (a toggle's with its tick)
	// and where the visible sliders stand.
	public static List<string> ScreenLines ()
	{
		List<string> lines = new List<string> ();
		lines.Add ("scene " + Application.loadedLevelName);
		if (SplashGUIGlobals.Instance != null) {
			lines.Add ("page " + SplashGUIGlobals.Instance.CurrentPage);
		}
		if (BattleGlobals.Instance != null) {
			lines.Add ("phase " + BattleGlobals.Instance.CurrentPhase);
		}
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType (typeof(UILabel)).OfType<UILabel> ()) {
			if (label.enabled && label.gameObject.activeInHierarchy && label.alpha > 0 && !string.IsNullOrEmpty (label.text) && OnScreen (label.gameObject)) {
				UIToggle toggle = label.GetComponent<UIToggle> ();
				lines.Add (label.name + ": " + label.text.Replace ("\n", " ") + (toggle == null ? "" : toggle.value ? " [x]" : " [ ]"));
			}
		}
		foreach (UISlider slider in UnityEngine.Object.FindObjectsOfType (typeof(UISlider)).OfType<UISlider> ()) {
			if (slider.gameObject.activeInHierarchy && OnScreen (slider.gameObject)) {
				lines.Add (slider.name + ": " + slider.value.ToString ("0.00", CultureInfo.InvariantCulture));
			}
		}
		return lines;
	}

	static void Show ()
	{
		foreach (string line in ScreenLines ()) {
			Console.WriteLine ("  | " + line);
		}
	}
}
