// Stand-in for Unity's runtime services: Time, Input, Screen, Application, Debug, PlayerPrefs, LayerMask.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public static class Time {
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static int frameCount { get; private set; }
		public static float timeScale = 1f;

		internal static void Advance(float seconds) {
			frameCount++;
			unscaledDeltaTime = seconds;
			unscaledTime += seconds;
			deltaTime = seconds * timeScale;
			time += deltaTime;
		}
		internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1f; }
	}

	public static class Input {
		static readonly HashSet<string> held = new HashSet<string>();
		// The start holds a key for the next frame: it reads as held and as pressed in that frame.
		public static void HoldKey(string key) { held.Add(key); }
		public static bool GetKey(string name) { return held.Contains(name); }
		public static bool GetKeyDown(string name) { return held.Contains(name); }
		internal static void EndFrame() { held.Clear(); }
		internal static void Clear() { held.Clear(); }
	}

	public static class Screen {
		public static int width = 750;
		public static int height = 1334;
	}

	public static class Application {
		public static bool isEditor;
		/// <summary>
		/// isPlaying is fixed at true here; in the Unity editor it is false outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate = -1;
		public static string streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static string bundleIdentifier = "com.example.dicegame";
		static string dataPath;
		public static string persistentDataPath {
			get { return dataPath; }
			set { dataPath = value; Directory.CreateDirectory(value); PlayerPrefs.Load(); }
		}
		/// <summary>
		/// OpenURL only logs the address to standard error, whereas Unity hands it to the system to
		/// open.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("[link] " + url); }
	}

	public static class Debug {
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
	}

	// Kept in PlayerPrefs.json under Application.persistentDataPath, written on every change.
	public static class PlayerPrefs {
		static Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();
		static string FilePath { get { return Application.persistentDataPath == null ? null : Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		internal static void Load() {
			values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
		}
		static void Set(string key, object value) { values[key] = JsonSerializer.SerializeToElement(value); Save(); }
		public static void Save() { if (FilePath != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(values)); }

		public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); Save(); }
	}

	public struct LayerMask {
		// Unity's built-in layers; the project's own are added by the start from its settings.
		public static readonly Dictionary<string, int> Layers = new Dictionary<string, int> { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 } };
		public int value;
		public static int NameToLayer(string layerName) { return Layers.TryGetValue(layerName, out int layer) ? layer : -1; }
	}
}
