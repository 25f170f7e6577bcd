// Stand-in for the Unity engine (UnityEngine): time, input, screen, application, logging, player preferences,
// quality settings and scene management. The start program sets what a phone's hardware would give.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		/// <summary>
		/// This is a fixed step of one over Engine.FrameRate rather than the measured frame time
		/// that Unity reports.
		/// </summary>
		public static float deltaTime { get { return 1f / Engine.FrameRate; } }
		public static float fixedDeltaTime { get { return 1f / Engine.FrameRate; } }
		public static int frameCount { get; internal set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None, Escape, Space, Return }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static List<Touch> touches = new List<Touch>();

		public static Vector3 acceleration;

		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static float GetAxisRaw(string axisName) { return Mathf.Round(GetAxis(axisName)); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }

		/// <summary>Holds an axis at a value until it is set again (a held key).</summary>
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		/// <summary>The key goes down during the next frame.</summary>
		public static void PressKey(KeyCode key) { keysDown.Add(key); }
		/// <summary>The touches that the next frame sees.</summary>
		public static void SetTouches(params Touch[] current) { touches = current.ToList(); }

		internal static void EndFrame() { keysDown.Clear(); touches.Clear(); }
		internal static void Reset() { axes.Clear(); EndFrame(); acceleration = Vector3.zero; }
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
	}

	public enum RuntimePlatform { Android }

	public static class Application
	{
		public static string persistentDataPath = Path.Combine(Environment.CurrentDirectory, "data");
		/// <summary>
		/// These are fixed values here, whatever machine runs the program.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		/// <summary>
		/// This prints the address instead of opening it as Unity would.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("[open url] " + url); }
		public static void Quit()
		{
			PlayerPrefs.Save();
			Engine.QuitRequested = true;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
		/// <summary>
		/// Nothing is drawn here; Unity draws the line in the editor's Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	/// <summary>Kept in one file, PlayerPrefs.json, under Application.persistentDataPath; written by Save and at quit.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
				return values;
			}
		}

		static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); }
		static bool TryGet(string key, JsonValueKind kind, out JsonElement value) { return Values.TryGetValue(key, out value) && value.ValueKind == kind; }

		public static int GetInt(string key, int defaultValue = 0)
		{
			JsonElement v;
			return TryGet(key, JsonValueKind.Number, out v) && v.TryGetInt32(out int i) ? i : defaultValue;
		}
		public static float GetFloat(string key, float defaultValue = 0f)
		{
			JsonElement v;
			return TryGet(key, JsonValueKind.Number, out v) ? v.GetSingle() : defaultValue;
		}
		public static string GetString(string key, string defaultValue = "")
		{
			JsonElement v;
			return TryGet(key, JsonValueKind.String, out v) ? v.GetString() : defaultValue;
		}
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
		internal static void Reload() { values = null; }
	}

	public static class QualitySettings
	{
		static int level;
		public static float shadowDistance;
		public static void SetQualityLevel(int index) { level = index; }
		public static int GetQualityLevel() { return level; }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public Scene(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }
		public int buildIndex { get; }
		public string name { get; }
	}

	public static class SceneManager
	{
		/// <summary>Takes effect at the end of the frame: objects not kept by DontDestroyOnLoad go, the registered builder runs.</summary>
		public static void LoadScene(int sceneBuildIndex) { Engine.LoadScene(sceneBuildIndex); }
		public static Scene GetActiveScene() { return Engine.activeScene; }
	}
}

namespace UnityEngine.Networking
{
	// Declared only: LevelManager imports it.
	internal static class NetworkingNamespace { }
}
