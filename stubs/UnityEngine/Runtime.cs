// Stand-in for the Unity engine: time, input, screen, camera, hit testing, application,
// PlayerPrefs, Resources and WWW.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		/// <summary>
		/// Stays at Engine.FrameTime because Advance never changes it, whereas Unity measures each
		/// frame.
		/// </summary>
		public static float deltaTime { get; private set; } = Engine.FrameTime;
		/// <summary>
		/// Returns game time here, whereas Unity reports wall-clock time.
		/// </summary>
		public static float realtimeSinceStartup { get { return time; } }
		public static int frameCount { get; private set; }
		internal static void Advance(float dt) { time += dt; frameCount++; }
		internal static void Reset() { time = 0; frameCount = 0; }
	}

	public enum KeyCode { None, Escape }

	/// <summary>The host sets the pointer and the keys; down and up flags last one frame.</summary>
	public static class Input
	{
		public static bool multiTouchEnabled;
		public static Vector3 mousePosition;
		static bool held, down, up;
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		/// <summary>
		/// Only button 0 is modelled, so any other button index always gives false in this stub.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && (held || down); }
		public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		public static void Press(Vector3 position) { mousePosition = position; down = true; held = true; }
		public static void Move(Vector3 position) { mousePosition = position; }
		public static void Release(Vector3 position) { mousePosition = position; held = false; up = true; }
		public static void PressKey(KeyCode key) { keysDown.Add(key); }

		internal static void EndFrame() { down = false; up = false; keysDown.Clear(); }
		internal static void Reset() { EndFrame(); held = false; mousePosition = Vector3.zero; Physics2D.target = null; }
	}

	public static class Screen
	{
		public static int width { get { return 750; } }
		public static int height { get { return 1334; } }
		public static float dpi { get { return 326; } }
	}

	public static class QualitySettings
	{
		public static int vSyncCount;
	}

	public class Camera : Behaviour
	{
		public static Camera main;
		public Color backgroundColor;
		public float orthographicSize = 667;

		/// <summary>
		/// Unity's Camera.main finds the enabled camera tagged MainCamera, but here it is simply
		/// the first Camera ever constructed.
		/// </summary>
		public Camera() { if (main == null) main = this; }

		float Units { get { return 2 * orthographicSize / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * Units, c.y + (p.y - Screen.height / 2f) * Units, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / Units + Screen.width / 2f, (p.y - c.y) / Units + Screen.height / 2f, p.z - c.z);
		}
	}

	public struct RaycastHit2D
	{
		public Transform transform;
	}

	/// <summary>Hit testing: the host puts the object it taps under the pointer.</summary>
	public static class Physics2D
	{
		public static Transform target;
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			// Origin and direction are ignored, unlike Unity, which casts against colliders. The
			// hit is whatever the host stored in target, provided its object is active in the
			// hierarchy.
			return new RaycastHit2D { transform = target != null && target.gameObject.activeInHierarchy ? target : null };
		}
	}

	public static class LayerMask
	{
		/// <summary>
		/// Unity returns -1 for an unknown layer name, but this stub gives 0 for every name except
		/// "UI".
		/// </summary>
		public static int NameToLayer(string name) { return name == "UI" ? 5 : 0; }
	}

	public enum RuntimePlatform { LinuxPlayer, IPhonePlayer, Android }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { English, Chinese, French, German, Hungarian, Italian, Japanese, Korean, Portuguese, Russian, Spanish }

	public static class Application
	{
		public static int targetFrameRate;
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static string persistentDataPath { get { return PlayerPrefs.Folder; } }
		public static bool quitRequested { get; private set; }

		public static void Quit() { quitRequested = true; Console.WriteLine("[app] quit"); }
		public static void OpenURL(string url) { Console.WriteLine("[app] open url " + url); }
		public static void CaptureScreenshot(string path) { Console.WriteLine("[app] screenshot " + path); }
		internal static void Reset() { quitRequested = false; }
	}

	/// <summary>Kept in playerprefs.json in the data folder (GAME_DATA_DIR, else ~/.numbers-game).</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values;

		public static string Folder
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".numbers-game");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		static string FilePath { get { return Path.Combine(Folder, "playerprefs.json"); } }

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
						: new Dictionary<string, JsonElement>();
				return values;
			}
		}

		internal static void Reload() { values = null; }

		static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetInt32() : defaultValue;
		}
		public static float GetFloat(string key, float defaultValue = 0)
		{
			return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
		}
		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	/// <summary>Text files under Resources/ next to the program; art comes back as a blank placeholder.</summary>
	public static class Resources
	{
		public static Object Load(string path, Type type)
		{
			if (type == typeof(TextAsset))
			{
				string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
				if (!Directory.Exists(dir)) return null;
				foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
					return new TextAsset { name = path, text = File.ReadAllText(file) };
				return null;
			}
			// Unity returns null for a missing asset, but any type other than TextAsset gives a
			// fresh blank instance named after the path, whether or not a file exists.
			Object o = (Object)Activator.CreateInstance(type);
			o.name = path;
			return o;
		}
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
	}

	/// <summary>A request that finishes at once: this machine reaches no web server, so it reports an error.</summary>
	public class WWW : IDisposable
	{
		public string url;
		public string error = "no network";
		public string text = "";
		public Texture2D texture { get { return null; } }
		public bool isDone { get { return true; } }
		public WWW(string url) { this.url = url; }
		public void Dispose() { }
	}

	public class AndroidJavaObject : IDisposable
	{
		public void Call(string method, params object[] args) { }
		public T CallStatic<T>(string method, params object[] args) { return default(T); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }
	}

	public enum AndroidActivityIndicatorStyle { DontShow, Large }

	public static class Handheld
	{
		public static bool indicatorShown;
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
		public static void StartActivityIndicator() { indicatorShown = true; }
		public static void StopActivityIndicator() { indicatorShown = false; }
	}
}
