// Stand-in for Unity's engine (UnityEngine): input, time, screen, player prefs, logging, levels
// and the clipboard. The host sets the input through Engine.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space, Comma, Period,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow, DownArrow, RightArrow, LeftArrow, PageUp, PageDown,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		LeftShift, RightShift, LeftControl, RightControl,
		Mouse0, Mouse1, Mouse2
	}

	/// <summary>
	/// Reads the state the host sets. A Down or Up is true in the one frame after the change.
	/// </summary>
	public static class Input
	{
		internal static HashSet<KeyCode> held = new HashSet<KeyCode>();
		static HashSet<KeyCode> previous = new HashSet<KeyCode>();
		internal static Vector3 mouse = Vector3.zero;
		internal static float scroll;

		public static Vector3 mousePosition
		{
			get { return mouse; }
		}

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return held.Contains(key) && !previous.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return !held.Contains(KeyCode.Mouse0 + button) && previous.Contains(KeyCode.Mouse0 + button);
		}

		public static float GetAxis(string axisName)
		{
			// Every name other than the scroll wheel gives 0 in this stub; Unity reads the
			// configured axes, such as "Horizontal", and throws for a name it does not know.
			return axisName == "Mouse ScrollWheel" ? scroll : 0f;
		}

		internal static void EndFrame()
		{
			previous = new HashSet<KeyCode>(held);
			scroll = 0f;
		}

		internal static void Clear()
		{
			held.Clear();
			previous.Clear();
			mouse = Vector3.zero;
			scroll = 0f;
		}
	}

	/// <summary>
	/// Each frame is 0.02 s of game time, fixed steps included.
	/// </summary>
	public static class Time
	{
		public static float deltaTime
		{
			// This stub always gives 0.02; Unity reports the measured length of the last frame.
			get { return 0.02f; }
		}

		public static float fixedDeltaTime
		{
			get { return 0.02f; }
		}

		public static float time { get; internal set; }

		public static int frameCount { get; internal set; }
	}

	public static class Screen
	{
		public static int width = 1024;
		public static int height = 768;
	}

	/// <summary>
	/// Kept in memory for the run. A missing key gives "" or 0.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values = new Dictionary<string, object>();

		public static void SetString(string key, string value)
		{
			values[key] = value;
		}

		public static string GetString(string key)
		{
			object value;
			return values.TryGetValue(key, out value) && value is string ? (string)value : string.Empty;
		}

		public static void SetInt(string key, int value)
		{
			values[key] = value;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			object value;
			return values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public static void DeleteAll()
		{
			values.Clear();
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}

		/// <summary>
		/// The body is empty, so nothing is drawn; Unity shows the ray in the Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
		}
	}

	public static class Application
	{
		public static string loadedLevelName
		{
			get { return loadedLevel; }
		}

		internal static string loadedLevel = string.Empty;

		public static string dataPath
		{
			get { return Directory.GetCurrentDirectory() + "/Assets"; }
		}

		/// <summary>
		/// The level loads at the end of the frame.
		/// </summary>
		public static void LoadLevel(string name)
		{
			Engine.pendingLevel = name;
		}
	}

	public class AsyncOperation
	{
		public bool isDone;
		public float progress;
	}

	public struct LayerMask
	{
		internal static Dictionary<string, int> layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
		};

		public static int NameToLayer(string layerName)
		{
			int index;
			return layers.TryGetValue(layerName, out index) ? index : -1;
		}
	}

	public class GUIContent
	{
		public string text;

		public GUIContent(string text)
		{
			this.text = text;
		}
	}

	public static class GUIUtility
	{
		public static string systemCopyBuffer = string.Empty;
	}

	public class TextEditor
	{
		public GUIContent content = new GUIContent(string.Empty);
		string selection = string.Empty;

		public void SelectAll()
		{
			selection = content.text;
		}

		public void Copy()
		{
			GUIUtility.systemCopyBuffer = selection;
		}
	}
}
