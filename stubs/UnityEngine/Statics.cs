// Stand-in for Unity's static services (Time, Debug, Application, Screen, Input, PlayerPrefs, ...), enums and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum Space { World, Self }
	public enum KeyCode { Escape = 27, Space = 32, Menu = 319 }
	public enum WrapMode { Default = 0, Loop = 2 }
	public enum SkinQuality { Bones2 = 2 }
	public enum SystemLanguage { English = 10 }
	public enum DeviceType { Desktop = 3 }

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

	public static class Time
	{
		public static float time, deltaTime, realtimeSinceStartup;
		internal static int frameCount;
		/// <summary>
		/// This gives the raw deltaTime, unlike Unity, which returns a smoothed value.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
	}

	public static class Debug
	{
		// the log goes to standard error: standard output is the host's
		public static void Log(object message) { Console.Error.WriteLine(message); }
		/// <summary>
		/// Empty here, while Unity's Debug.Break pauses the editor.
		/// </summary>
		public static void Break() { }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	public static class Application
	{
		/// <summary>
		/// Always Android in this stub, while Unity reports the platform it is really running on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string persistentDataPath { get { Directory.CreateDirectory(EngineHost.PersistentDataPath); return EngineHost.PersistentDataPath; } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int loadedLevel { get { return Engine.level; } }
		public static string loadedLevelName { get { return Engine.levelName; } }
		public static bool isLoadingLevel { get { return Engine.pendingLevel != null; } }
		public static void LoadLevel(int index) { Engine.LoadLevel(index, null); }
		public static AsyncOperation LoadLevelAsync(int index) { return Engine.LoadLevel(index, null); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.LoadLevel(-1, name); }
	}

	public struct Resolution { public int width, height; }

	public static class Screen
	{
		/// <summary>
		/// Screen size is fixed at 960 by 640 in this stub, not read from a display as Unity does.
		/// </summary>
		public static int width { get { return 960; } }
		public static int height { get { return 640; } }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
	}

	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
	}

	// Touches and the mouse are what the host fed for this frame (EngineHost.Touch): one finger, the mouse button following it.
	// The host's taps on widgets go straight to the tapped object (UICamera.Tap).
	public static class Input
	{
		internal static Touch? touch;
		public static bool multiTouchEnabled;
		public static int touchCount { get { return touch == null ? 0 : 1; } }
		public static Touch GetTouch(int index) { if (touch == null || index != 0) throw new IndexOutOfRangeException(); return touch.Value; }
		public static Vector3 mousePosition { get { return touch == null ? Vector3.zero : (Vector3)touch.Value.position; } }
		public static bool GetMouseButton(int button) { return button == 0 && touch != null && touch.Value.phase != TouchPhase.Ended && touch.Value.phase != TouchPhase.Canceled; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && touch != null && touch.Value.phase == TouchPhase.Began; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && touch != null && touch.Value.phase == TouchPhase.Ended; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier = "0123456789abcdef0123456789abcdef01234567";
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "Stand-in"; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string processorType { get { return "CPU"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return 2048; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static string graphicsDeviceName { get { return "None"; } }
		public static string graphicsDeviceVendor { get { return "None"; } }
		public static string graphicsDeviceVersion { get { return "None"; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static int graphicsPixelFillrate { get { return -1; } }
		public static bool supportsVertexPrograms { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static bool supportsInstancing { get { return false; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsComputeShaders { get { return false; } }
		public static int supportedRenderTargetCount { get { return 1; } }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int i = line.IndexOf('\t');
							if (i > 0) values[line.Substring(0, i)] = Uri.UnescapeDataString(line.Substring(i + 1));
						}
				}
				return values;
			}
		}
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static void Save() { File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "\t" + Uri.EscapeDataString(kv.Value))); }
	}

	public static class Random
	{
		static System.Random rng = new System.Random();
		public static int Range(int min, int max) { return rng.Next(min, max); }
	}

	public static class Physics
	{
		internal static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "UI3D", "TopUI" };
		/// <summary>
		/// Always a miss with a default hit, unlike Unity, which tests the ray against the scene's
		/// colliders.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance) { hit = new RaycastHit(); return false; }
	}

	public static class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes(Camera camera) { return new Plane[6]; }
		/// <summary>
		/// Every box counts as visible here, while Unity tests it against the camera's frustum
		/// planes.
		/// </summary>
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) { return true; }
	}

	public static class RenderSettings { public static Color ambientLight; }

	public static class Graphics
	{
		public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}

	public sealed class GUILayoutOption { }
	public static class GUI { public static bool enabled = true; }
	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { }
		/// <summary>
		/// Never reports a click in this stub, while Unity's GUILayout.Button returns true on the
		/// frame it is clicked.
		/// </summary>
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginArea(Rect rect) { }
		public static void EndArea() { }
	}
}
