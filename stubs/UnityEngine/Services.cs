// Stand-in for the game engine's services (UnityEngine), not the engine: see README.
// Nothing here renders, simulates physics or plays sound: it keeps what the scripts set and ask.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Debug
    {
        static void write(string kind, object message)
        {
            string line = kind + message;
            lock (EngineHost.log) EngineHost.log.Add(line);
            if (EngineHost.echo) Console.WriteLine(line);
        }
        public static void Log(object message) { write("", message); }
        public static void LogWarning(object message) { write("Warning: ", message); }
        public static void LogError(object message) { write("Error: ", message); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode { Escape }
    public enum TouchPhase { Began, Moved }
    public enum RuntimePlatform { LinuxEditor, Android, IPhonePlayer }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
        public Vector2 deltaPosition;
    }

    public static class Input
    {
        internal static bool mouseDown;
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static Touch[] touches = new Touch[0];
        public static bool multiTouchEnabled { get; set; }
        public static Vector3 mousePosition { get; internal set; }
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; }
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; }
        public static int loadedLevel { get; internal set; }
        public static void LoadLevel(int index) { EngineHost.requestedLevel = index; }
    }

    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key) { return values.TryGetValue(key, out object v) && v is int i ? i : 0; }
        public static string GetString(string key) { return values.TryGetValue(key, out object v) && v is string s ? s : ""; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }
        /// <summary>
        /// Save writes nothing, so values live only in memory for this process, unlike Unity, which
        /// writes them to persistent storage.
        /// </summary>
        public static void Save() { }
        public static void DeleteAll() { values.Clear(); }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }

    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        /// <summary>
        /// The type argument is ignored, so a registered object or a found file comes back whatever
        /// type was asked for, unlike Unity, which returns only an asset of that type. A .png gives
        /// an empty Texture2D.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            if (EngineHost.resources.TryGetValue(path, out Object registered)) return registered;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(file + ".json")) return new TextAsset(File.ReadAllText(file + ".json")) { name = Path.GetFileName(path) };
            if (File.Exists(file + ".txt")) return new TextAsset(File.ReadAllText(file + ".txt")) { name = Path.GetFileName(path) };
            if (File.Exists(file + ".png")) return new Texture2D { name = Path.GetFileName(path) };
            return null;
        }
    }

    public static class Random
    {
        internal static System.Random generator = new System.Random();
        public static int Range(int min, int max) { return max <= min ? min : generator.Next(min, max); }
    }

    public class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<byte[]> request;
        string failure;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            request = send(url, postData, headers);
        }

        async Task<byte[]> send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    message.Content = new ByteArrayContent(postData);
                    foreach (var header in headers ?? new Dictionary<string, string>())
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false);
                byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                return body;
            }
            catch (Exception e)
            {
                failure = e.Message;
                return new byte[0];
            }
        }

        public bool isDone { get { return request.IsCompleted; } }
        public string error { get { request.Wait(); return failure; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(request.Result); } }
        public string data { get { return text; } }
    }

    public class Collider2D : Behaviour { }
    public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.zero; }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Direction is ignored. The hit is the first enabled BoxCollider2D on an active object
        /// whose box, unrotated and centred on its transform position, contains the origin. Unity
        /// instead casts along the direction and returns the nearest collider.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            BoxCollider2D hit = EngineHost.objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<BoxCollider2D>())
                .FirstOrDefault(c => c.enabled && Mathf.Abs(origin.x - c.transform.position.x) <= c.size.x / 2
                                                && Mathf.Abs(origin.y - c.transform.position.y) <= c.size.y / 2);
            return new RaycastHit2D { collider = hit };
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        public static Camera main
        {
            get
            {
                return EngineHost.objects.Where(o => o.activeInHierarchy && o.tag == "MainCamera")
                    .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float scale = orthographicSize / (Screen.height / 2f);
            Vector3 p = transform.position;
            return new Ray(new Vector3(p.x + (position.x - Screen.width / 2f) * scale, p.y + (position.y - Screen.height / 2f) * scale, p.z), Vector3.forward);
        }
    }

    public class Light : Behaviour { }

    public class Material : Object
    {
        /// <summary>
        /// SetTextureOffset does nothing here, unlike Unity, which shifts the material's texture.
        /// </summary>
        public void SetTextureOffset(string propertyName, Vector2 offset) { }
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class Animator : Behaviour
    {
        public readonly List<string> played = new List<string>();
        /// <summary>
        /// Play only records the state name, ignores layer and time, and animates nothing, unlike
        /// Unity.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { played.Add(stateName); }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public bool isPlaying { get; private set; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Play() { isPlaying = true; }
    }

    public enum TextAnchor { UpperLeft }

    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>
        /// Label only records the text, ignores position and style, and draws nothing, unlike
        /// Unity, which draws it.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { EngineHost.labels.Add(text); }
    }
}
