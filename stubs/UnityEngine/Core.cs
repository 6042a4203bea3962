// Stand-in for the engine's services and plain components: attributes, Input (fed by the host),
// Application, PlayerPrefs (a file in persistentDataPath), Screen, Resources (files in a folder),
// Camera, audio, animation, particles, sprites and textures (state only), 2D physics (plain
// integration and bounds line casts), and the Android bridge (calls are logged).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute(int min = 3, int max = 3) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }

    public enum KeyCode { None, Escape, Return, Space, Y, N, Backspace, Tab, LeftArrow, RightArrow, UpArrow, DownArrow, Mouse0 }

    public static class Input
    {
        static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static bool mousePending, mouseDown;

        /// <summary>Not the engine's API: the host presses a key, down for the next frame.</summary>
        public static void PressKey(KeyCode key) { lock (pending) pending.Add(key); }

        /// <summary>Not the engine's API: the host clicks, the mouse button down for the next frame.</summary>
        public static void Click() => mousePending = true;

        internal static void NextFrame()
        {
            lock (pending)
            {
                down.Clear();
                down.UnionWith(pending);
                pending.Clear();
            }
            mouseDown = mousePending;
            mousePending = false;
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Unity makes this true in the frame the key is released; here it is true in the same
        /// single frame as GetKeyDown.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Unity reports a key every frame it is held; here a press counts for one frame only.
        /// </summary>
        public static bool GetKey(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        /// <summary>
        /// True in the frame of the click itself, unlike Unity, which reports the release frame, so
        /// a click is pressed and released in one frame.
        /// </summary>
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseDown;
        /// <summary>
        /// Always the origin, where Unity gives the pointer's pixel position.
        /// </summary>
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => 0;
    }

    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer, WindowsPlayer, OSXPlayer }

    public static class Application
    {
        /// <summary>The folder the host sets (a setting); PlayerPrefs and saves live there.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "javelin-data");
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Fixed here, where Unity reports the real platform and whether the editor runs.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static string version { get; set; } = "1.0";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            // Unity closes the player; this only logs and sets the loop's quit flag.
            EngineLoop.QuitRequested = true;
        }

        /// <summary>
        /// Only logged; Unity opens the address.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);

        /// <summary>Writes a blank PNG placeholder (no pixels are rendered).</summary>
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            File.WriteAllBytes(filename, Texture2D.BlankPng);
            Debug.Log("Application.CaptureScreenshot " + filename);
        }
    }

    public enum SystemLanguage { English, Finnish, German, French, Spanish, Italian, Portuguese, Russian, Swedish, Japanese, Chinese, Korean, Unknown }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string File => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (System.IO.File.Exists(File))
                        foreach (string line in System.IO.File.ReadAllLines(File))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                        }
                }
                return values;
            }
        }

        /// <summary>Not the engine's API: forgets what was read, so the next read loads the file again.</summary>
        public static void Reload() => values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        /// <summary>
        /// Each change rewrites the file at once, whereas Unity keeps changes in memory until Save
        /// or a normal quit.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) => SetString(key, value.ToString());
        public static void SetFloat(string key, float value) => SetString(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllLines(File, Values.Select(kv => Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value)));
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable and fixed at 1280 by 720, where Unity's read-only values give the real window
        /// size.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
    }

    public static class Resources
    {
        /// <summary>The folder that stands for the build's Resources (a setting of the host).</summary>
        public static string Folder { get; set; } = "Resources";

        /// <summary>A file of the folder named path plus any extension, as a TextAsset; null when there is none.</summary>
        public static Object Load(string path)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
            return file == null ? null : new TextAsset { name = path, bytes = System.IO.File.ReadAllBytes(file) };
        }

        /// <summary>
        /// Load always makes a TextAsset, so asking for a Texture2D or an AudioClip yields null,
        /// unlike Unity.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public enum TextureFormat { RGB24, ARGB32, RGBA32 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Sizes and bytes only; no pixels.</summary>
    public class Texture2D : Texture
    {
        internal static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");
        byte[] data;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        /// <summary>
        /// Nothing is decoded: the size stays as built and any non-null bytes count as success,
        /// unlike Unity.
        /// </summary>
        public bool LoadImage(byte[] bytes) { data = bytes; return bytes != null; }
        /// <summary>
        /// Gives the loaded bytes unchanged, or the blank PNG at any size, where Unity encodes the
        /// pixels.
        /// </summary>
        public byte[] EncodeToPNG() => data ?? BlankPng;
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite { texture = texture, name = texture?.name };
    }

    public class Material : Object { }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    /// <summary>State only: what would be playing.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        float endTime = -1f;
        public bool isPlaying => clip != null && (loop ? endTime < 0 && playing : Time.time < endTime);
        bool playing;
        public void Play() { playing = true; endTime = loop ? -1f : Time.time + (clip?.length ?? 0f); }
        public void Stop() { playing = false; endTime = 0f; }
        /// <summary>
        /// Unity's Pause keeps the playback position for UnPause; here it is Stop.
        /// </summary>
        public void Pause() => Stop();
        /// <summary>
        /// Plays nothing, where Unity plays the clip once.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { }
    }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public struct AnimatorStateInfo
    {
        public int nameHash;
        public float normalizedTime;
    }

    /// <summary>State only: the last state played, its normalized time (advanced by speed) and the parameters set.</summary>
    public class Animator : Behaviour
    {
        public float speed = 1f;
        public AnimatorCullingMode cullingMode;
        public string CurrentState { get; private set; }
        int stateHash;
        float stateStart;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        /// <summary>
        /// The hash comes from string.GetHashCode, not Animator.StringToHash, so it won't match
        /// hashes made that way.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { CurrentState = stateName; Play(stateName.GetHashCode(), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { stateHash = stateNameHash; stateStart = Time.time - normalizedTime; }
        /// <summary>
        /// Seconds since Play times speed, not a fraction of the clip: played at time 2 with speed
        /// 1, it reads 0.5 at time 2.5, where Unity divides by the clip length.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) =>
            new AnimatorStateInfo { nameHash = stateHash, normalizedTime = (Time.time - stateStart) * speed };
        /// <summary>
        /// A trigger stays set until ResetTrigger, since no transition consumes it as in Unity.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters.Remove(name);
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
    }

    /// <summary>State only: whether it plays, and the particles emitted (at the system's position, not moving).</summary>
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float remainingLifetime;
        }

        readonly List<Particle> particles = new List<Particle>();
        [field: SerializeField] public bool isPlaying { get; private set; }
        public float emissionRate { get; set; } = 10f;
        public int particleCount => particles.Count;
        public MainModule main => new MainModule(this);
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public float startLifetime = 5f;
        float emitted;
        public void Emit(int count) { for (int i = 0; i < count; i++) particles.Add(new Particle { position = transform.position, remainingLifetime = startLifetime }); }

        /// <summary>A frame of the player loop: a playing system emits at its rate, each particle moves by its velocity and dies when its lifetime is over.</summary>
        internal void Simulate(float dt)
        {
            for (emitted += isPlaying ? emissionRate * dt : 0f; emitted >= 1f; emitted--) Emit(1);
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.position += p.velocity * dt;
                p.remainingLifetime -= dt;
                if (p.remainingLifetime > 0f) particles[i] = p; else particles.RemoveAt(i);
            }
        }
        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }
        public void SetParticles(Particle[] buffer, int size)
        {
            particles.Clear();
            particles.AddRange(buffer.Take(size));
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public Color startColor { get => system.startColor; set => system.startColor = value; }
            public float simulationSpeed { get => system.simulationSpeed; set => system.simulationSpeed = value; }
        }

        internal Color startColor = Color.white;
        internal float simulationSpeed = 1f;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        /// <summary>
        /// Any Camera found, with no MainCamera tag check as in Unity.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
    }

    public static class LayerMask
    {
        static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>Names get layer numbers as they are first asked for.</summary>
        public static int NameToLayer(string name)
        {
            // Unity returns -1 for an undefined layer; here the name is appended, so a misspelt
            // name gets a new number.
            if (!layers.Contains(name)) layers.Add(name);
            return layers.IndexOf(name);
        }
    }

    public enum ForceMode2D { Force, Impulse }

    /// <summary>Plain integration of velocity and forces each fixed step (see EngineLoop.FixedStep).</summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        public bool isKinematic;
        public float angularVelocity;
        public float rotation;
        Vector2 force;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += f / mass; else force += f;
        }

        internal void Integrate(float dt)
        {
            if (isKinematic) { force = Vector2.zero; return; }
            velocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
            force = Vector2.zero;
            position += velocity * dt;
            if (angularVelocity != 0f) transform.localEulerAngles = new Vector3(0, 0, transform.localEulerAngles.z + angularVelocity * dt);
            RestOnColliders();
        }

        /// <summary>A falling body with a collider comes to rest on the top of the colliders below it.</summary>
        void RestOnColliders()
        {
            var own = GetComponent<Collider2D>();
            if (own == null || velocity.y > 0f) return;
            Vector2 c = position + own.offset;
            float bottom = c.y - own.size.y / 2;
            foreach (var other in Object.FindObjectsOfType<Collider2D>())
            {
                if (other.gameObject == gameObject || other.isTrigger || !other.enabled) continue;
                Vector2 o = (Vector2)other.transform.position + other.offset;
                float top = o.y + other.size.y / 2;
                if (Math.Abs(c.x - o.x) > (own.size.x + other.size.x) / 2 || bottom >= top || bottom < o.y - other.size.y / 2) continue;
                position += new Vector2(0, top - bottom);
                velocity.y = 0f;
                return;
            }
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public Vector2 size = Vector2.one;
        public bool isTrigger;

        internal bool Contains(Vector2 p)
        {
            Vector2 c = (Vector2)transform.position + offset;
            return Math.Abs(p.x - c.x) <= size.x / 2 && Math.Abs(p.y - c.y) <= size.y / 2;
        }
    }

    public class BoxCollider2D : Collider2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);

        /// <summary>
        /// A static constructor runs on the first use of Physics2D, so until some code touches it
        /// no Rigidbody2D moves; Unity simulates bodies anyway.
        /// </summary>
        static Physics2D() => EngineLoop.FixedStep += () =>
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>()) body.Integrate(Time.fixedDeltaTime);
        };

        /// <summary>The first collider on the mask's layers whose bounds the line from start to end crosses.</summary>
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = ~0)
        {
            const int steps = 32;
            // Samples 33 points, one every 0.1 on a 3.2-long line, so thinner colliders can be
            // missed, and the first collider found wins rather than the nearest one, as in Unity.
            foreach (var c in Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0))
                for (int i = 0; i <= steps; i++)
                {
                    Vector2 p = Vector2.Lerp(start, end, i / (float)steps);
                    if (c.Contains(p)) return new RaycastHit2D { collider = c, point = p };
                }
            return default;
        }
    }

    /// <summary>Android's Java bridge: each call is logged, nothing runs.</summary>
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; Debug.Log("AndroidJavaObject " + className); }
        public void Call(string method, params object[] args) => Debug.Log("AndroidJavaObject " + className + "." + method + "(" + string.Join(", ", args) + ")");
        public T GetStatic<T>(string field) where T : class
        {
            Debug.Log("AndroidJavaObject " + className + "." + field);
            // Any other type gives null, where Unity reads the Java field's value.
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(field) : null;
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
