// Stand-in for Unity's runtime services: Time, Application, Debug, PlayerPrefs (a file under persistentDataPath),
// Screen, Display, Cursor, QualitySettings, SortingLayer, AsyncOperation, SceneManager and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Each Advance adds the fixed Engine.FrameTime, scaled by timeScale for deltaTime, while Unity
    /// measures real elapsed time. fixedUnscaledDeltaTime also returns that frame step rather than
    /// Unity's fixed timestep.
    /// </summary>
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedUnscaledDeltaTime => Engine.FrameTime;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Engine.FrameTime;
            deltaTime = Engine.FrameTime * timeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0;
            frameCount = 0;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Always true here, while Unity reports whether the player actually has focus.
        /// </summary>
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath => Engine.DataPath;
        public static string dataPath => Path.Combine(Engine.DataPath, "Data");
        /// <summary>
        /// A fixed string, where Unity returns the project's version setting.
        /// </summary>
        public static string version => "1.0";
        /// <summary>
        /// Only logs the address, while Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Open URL: " + url);
        /// <summary>
        /// Only sets a flag on Engine, while Unity closes the player.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        sealed class Logger : ILogger
        {
            public bool logEnabled { get; set; } = true;
        }

        public static ILogger unityLogger { get; } = new Logger();
        /// <summary>
        /// Always false, where Unity reflects the kind of build.
        /// </summary>
        public static bool isDebugBuild => false;
        public static void Log(object message) { if (unityLogger.logEnabled) Console.Error.WriteLine(message); }
        /// <summary>
        /// Warnings and errors print exactly as Log does, without the log type Unity records.
        /// </summary>
        public static void LogWarning(object message) => Log(message);
        public static void LogError(object message) => Log(message);
        /// <summary>
        /// Does nothing, while Unity pauses the editor.
        /// </summary>
        public static void Break() { }
    }

    /// <summary>Kept in PlayerPrefs.json under persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> prefs;
        static string FilePath => Path.Combine(Engine.DataPath, "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Prefs
        {
            get
            {
                if (prefs == null)
                    prefs = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return prefs;
            }
        }

        internal static void Reload() => prefs = null;

        static void Set(string key, object value)
        {
            Prefs[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Engine.DataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue) =>
            Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue) =>
            Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        public static string GetString(string key) =>
            Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : "";
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct RefreshRate
    {
        public uint numerator, denominator;
    }

    public struct Resolution
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 },
        };

        /// <summary>
        /// preferredRefreshRate is ignored here and the size changes at once, while Unity uses the
        /// rate and applies the change at the end of the frame.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public sealed class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// Fixed at 1920 by 1080 whatever the monitor, unlike Unity.
        /// </summary>
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public struct SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            if (!names.Contains(name)) names.Add(name);
            return names.IndexOf(name);
        }
    }

    public enum KeyCode { None }

    public class YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        public bool allowSceneActivation { get; set; } = true;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public class PropertyAttribute : Attribute { }

    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
        public int order;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene };
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.LoadScene(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.LoadSceneAsync(sceneName);
    }
}

// Namespaces src/ imports without using anything from them; a namespace exists only with a type in it.
namespace UnityEngine.UI { internal static class Imported { } }
namespace UnityEngine.EventSystems { internal static class Imported { } }
namespace UnityEngine.Rendering { internal static class Imported { } }
namespace UnityEngine.Playables { internal static class Imported { } }
namespace UnityEngine.SocialPlatforms { internal static class Imported { } }
