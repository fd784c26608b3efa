// Stand-in for Unity's runtime services: Time, Input, Application, PlayerPrefs, Resources, Debug, QualitySettings, WWW and the touch keyboard.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine {
	public static class Time {
		/// <summary>
		/// Always 0.05 seconds in this stub, where Unity gives the measured time of the last frame.
		/// </summary>
		public static float deltaTime { get { return 0.05f; } }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public enum KeyCode { Escape = 27 }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
	public enum SystemLanguage { English = 10 }
	public enum TouchScreenKeyboardType { Default, ASCIICapable }

	public struct Touch {
		public Vector2 position { get; internal set; }
	}

	public static class Input {
		internal static Vector3 mouse;
		internal static Touch[] touchList = new Touch[0];
		static bool[] held = new bool[3], down = new bool[3], up = new bool[3];
		static HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get { return mouse; } }
		public static bool GetMouseButton(int button) { return held[button]; }
		public static bool GetMouseButtonDown(int button) { return down[button]; }
		public static bool GetMouseButtonUp(int button) { return up[button]; }
		public static int touchCount { get { return touchList.Length; } }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
		/// <summary>
		/// Always LandscapeLeft here; Unity reports how the device is actually held.
		/// </summary>
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.LandscapeLeft; } }

		internal static void SetButton(int button, bool pressed) {
			if (pressed && !held[button]) down[button] = true;
			if (!pressed && held[button]) up[button] = true;
			held[button] = pressed;
		}
		internal static void SetKey(KeyCode key, bool pressed) {
			if (!pressed && keysHeld.Contains(key)) keysUp.Add(key);
			if (pressed) keysHeld.Add(key); else keysHeld.Remove(key);
		}
		internal static void EndFrame() {
			Array.Clear(down, 0, 3);
			Array.Clear(up, 0, 3);
			keysUp.Clear();
		}
		internal static void Reset() {
			EndFrame();
			Array.Clear(held, 0, 3);
			keysHeld.Clear();
			mouse = Vector3.zero;
			touchList = new Touch[0];
			TouchScreenKeyboard.current = null;
		}
	}

	public class TouchScreenKeyboard {
		internal static TouchScreenKeyboard current;
		/// <summary>
		/// The keyboard type is ignored here, while Unity uses it to pick the layout.
		/// </summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) { return current = new TouchScreenKeyboard { text = text }; }
		public string text { get; set; }
		public bool done { get; internal set; }
	}

	public static class Application {
		public static bool isEditor { get { return false; } }
		public static string loadedLevelName { get; internal set; } = "";
		public static void LoadLevel(string name) { Engine.RequestLevel(name); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return Engine.RequestLevel(levelName); }
		public static void Quit() { Engine.QuitRequested = true; }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		// The application's own data folder, the one that also keeps PlayerPrefs.
		public static string persistentDataPath { get { return PlayerPrefs.Folder; } }
		/// <summary>
		/// Fixed to English; Unity returns the operating system's language.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int targetFrameRate { get; set; }
	}

	// Kept in <GAME_PREFS_DIR or ~/.game-prefs>/prefs.json, written at every change.
	public static class PlayerPrefs {
		static Dictionary<string, string> prefs;
		internal static string Folder {
			get {
				string dir = Environment.GetEnvironmentVariable("GAME_PREFS_DIR");
				return string.IsNullOrEmpty(dir) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-prefs") : dir;
			}
		}
		static Dictionary<string, string> Prefs {
			get {
				string file = Path.Combine(Folder, "prefs.json");
				if (prefs == null) prefs = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				return prefs;
			}
		}
		static void Set(string key, string value) {
			Prefs[key] = value;
			Directory.CreateDirectory(Folder);
			File.WriteAllText(Path.Combine(Folder, "prefs.json"), JsonSerializer.Serialize(prefs));
		}
		internal static void Forget() { prefs = null; }

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static int GetInt(string key) {
			string s;
			int value;
			return Prefs.TryGetValue(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
		}
		public static string GetString(string key) { string s; return Prefs.TryGetValue(key, out s) ? s : ""; }
		public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, value); }
	}

	public class TextAsset : Object {
		readonly byte[] data;
		public TextAsset(byte[] bytes) { data = bytes; }
		public byte[] bytes { get { return data; } }
		public string text { get { using (var r = new StreamReader(new MemoryStream(data), Encoding.UTF8, true)) return r.ReadToEnd(); } }
	}

	// Reads <app base dir>/Resources/<path>.<any extension> as a TextAsset.
	public static class Resources {
		/// <summary>
		/// Any asset comes back as a TextAsset here, whereas Unity loads whatever asset type is
		/// stored at the path.
		/// </summary>
		public static Object Load(string path) {
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault() : null;
			return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
		}
		/// <summary>
		/// Completes at once and unloads nothing, unlike Unity, which frees unused assets over
		/// time.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		/// <summary>
		/// Draws nothing here; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public static class QualitySettings {
		public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
		/// <summary>
		/// Always level 2 here; Unity returns the level currently set.
		/// </summary>
		public static int GetQualityLevel() { return 2; }
	}

	public enum AudioType { MPEG = 13 }

	// Only local files: a missing file gives an error, a found one a blank clip.
	public class WWW {
		readonly string path;
		public WWW(string url) {
			path = url.StartsWith("file://") ? url.Substring(7) : url;
			if (!File.Exists(path)) error = "Couldn't open file " + path;
		}
		public bool isDone { get { return true; } }
		public string error { get; private set; }
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) {
			return error == null ? new AudioClip { name = Path.GetFileNameWithoutExtension(path) } : null;
		}
	}
}
