// Stand-in for the Unity engine (UnityEngine): the application, the device (screen, input, touch
// keyboard), time, the log, PlayerPrefs and Resources. What the device gives comes from Engine's
// settings, which the start and the tests fill.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { Android, WP8Player }
	public enum SystemLanguage { English, Japanese }
	public enum KeyCode { Escape }
	public enum TouchScreenKeyboardType { Default }

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Application
	{
		public static int targetFrameRate { get; set; }
		public static RuntimePlatform platform => RuntimePlatform.Android;
		/// <summary>Japanese when the LANG setting starts with "ja", else English.</summary>
		public static SystemLanguage systemLanguage =>
			(Environment.GetEnvironmentVariable("LANG") ?? "").StartsWith("ja") ? SystemLanguage.Japanese : SystemLanguage.English;
		public static int loadedLevel => Engine.loadedLevel;
		public static string persistentDataPath => Folder(Engine.persistentDataPath);
		public static string temporaryCachePath => Folder(Engine.temporaryCachePath);

		static string Folder(string path) => Directory.CreateDirectory(path).FullName;

		/// <summary>The scene changes at the end of the frame.</summary>
		public static void LoadLevel(string name) => Engine.pendingLevel = name;
		public static void Quit() => Engine.quit = true;
	}

	public static class Screen
	{
		public static int width => Engine.screenWidth;
		public static int height => Engine.screenHeight;
		public static float dpi => Engine.screenDpi;
		public static int sleepTimeout { get; set; }
	}

	public static class Input
	{
		public static bool multiTouchEnabled { get; set; }
		public static Vector3 mousePosition => Engine.mousePosition;
		public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
	}

	public static class Time
	{
		public static float deltaTime => Engine.deltaTime;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message ?? "Null");
	}

	public static class Resources
	{
		public static Object Load(string path) => Engine.LoadPrefab(path);
	}

	public class TouchScreenKeyboard
	{
		public string text;

		/// <summary>The start types into the keyboard opened last.</summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection,
			bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			Debug.Log("[keyboard] " + textPlaceholder);
			return Engine.keyboard = new TouchScreenKeyboard { text = text };
		}
	}

	/// <summary>Values kept in a file in the data folder, so a later run finds them.</summary>
	public static class PlayerPrefs
	{
		internal static Dictionary<string, object> values;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
						values[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : p.Value.GetString();
				return values;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static void SetInt(string key, int value) => Values[key] = value;
		public static void SetString(string key, string value) => Values[key] = value;
		public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
	}
}
