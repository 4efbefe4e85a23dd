// Stand-in for Unity's built-in components and assets as plain state holders: renderers, Animator, audio, Camera,
// 2D colliders and Rigidbody2D (overlap tests in world space), Material, Sprite, TextAsset, AnimationCurve. No drawing, no sound.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [NonSerialized] Material mat;
        public Material material { get => mat ??= new Material(); set => mat = value; }
        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public sealed class SpriteMask : Renderer
    {
        public int frontSortingOrder { get; set; }
        public int backSortingOrder { get; set; }
    }

    public class Material : Object
    {
        /// <summary>
        /// These setters keep nothing, whereas Unity's Material stores each value for its shader.
        /// </summary>
        public void SetColor(string name, Color value) { }
        public void SetFloat(string name, float value) { }
        public void SetVector(string name, Vector4 value) { }
    }

    public class Sprite : Object { }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// This always gives 0 and has no keys, unlike Unity, which interpolates between the
        /// curve's keys.
        /// </summary>
        public float Evaluate(float time) => 0f;
    }

    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => name == state;
    }

    /// <summary>State machine stand-in: the played state's normalized time runs 0 to 1 over one second times speed.
    /// A state listed in Events (its clip is an asset: the start sets them) calls its methods on the scripts of the
    /// animator's object as its time passes them, after Update, as animation events do.</summary>
    public class Animator : Behaviour, IClonedState
    {
        public static readonly Dictionary<string, (float time, string method)[]> Events = new Dictionary<string, (float, string)[]>();
        internal static readonly List<Animator> pending = new List<Animator>();
        [NonSerialized] string state = "";
        [NonSerialized] float stateTime, since = float.NaN, speedValue = 1f, fired;

        internal static void FireEvents()
        {
            foreach (Animator a in pending.ToList())
            {
                if (a.destroyed || !Events.TryGetValue(a.state, out var events)) { pending.Remove(a); continue; }
                if (!a.isActiveAndEnabled) continue;
                float from = a.fired, now = a.Elapsed;
                a.fired = now;
                foreach (var e in events.Where(e => e.time >= from && e.time < now))
                    foreach (MonoBehaviour mb in a.go.components.OfType<MonoBehaviour>().Where(m => m.awoken && !m.destroyed).ToList())
                        Engine.Send(mb, e.method);
                if (events.All(e => e.time < a.fired)) pending.Remove(a);
            }
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        float Elapsed => stateTime + (float.IsNaN(since) ? 0 : (Time.time - since) * speedValue);

        public float speed
        {
            get => speedValue;
            set { stateTime = Elapsed; since = Time.time; speedValue = value; }
        }

        public void Play(string stateName)
        {
            if (stateName != state) Play(stateName, 0, 0f);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            stateTime = fired = normalizedTime;
            since = Time.time;
            if (Events.ContainsKey(stateName) && !pending.Contains(this)) pending.Add(this);
        }

        // A state hash of 0 replays the current state, the only hash the game passes.
        public void Play(int stateNameHash, int layer, float normalizedTime) => Play(state, layer, normalizedTime);

        /// <summary>
        /// The layer index is ignored and every layer reports the one state, unlike Unity, which
        /// keeps a state for each layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state, normalizedTime = Elapsed };

        void IClonedState.Cloned() { stateTime = Elapsed; since = Time.time; }
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioType { UNKNOWN, MPEG }
    public enum FFTWindow { Rectangular, Hamming }

    public sealed class AudioClip : Object
    {
        internal float clipLength = 1f;
        public float length => clipLength;
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
        /// <summary>
        /// Clips in this stub always count as loaded, and loading always succeeds at once.
        /// </summary>
        public bool LoadAudioData() => true;
    }

    public sealed class AudioListener : Behaviour
    {
        /// <summary>No sound is mixed here, so the spectrum is silent.</summary>
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples);
    }

    /// <summary>Plays nothing; isPlaying holds until the clip's length has passed (real time times pitch).</summary>
    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] bool playing, paused;
        [NonSerialized] float started, pausedAt;

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public float panStereo { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;

        float Now => paused ? pausedAt : Time.unscaledTime;

        public float time
        {
            get
            {
                if (!playing || clip == null) return 0f;
                float t = Math.Max(0f, (Now - started) * Math.Abs(pitch));
                return loop && clip.length > 0 ? t % clip.length : Math.Min(t, clip.length);
            }
            set => started = Now - value / Math.Max(Math.Abs(pitch), 1e-6f);
        }

        public bool isPlaying => playing && !paused && clip != null && (loop || (Now - started) * Math.Abs(pitch) < clip.length);

        public void Play() => PlayDelayed(0f);
        public void PlayDelayed(float delay) { playing = true; paused = false; started = Time.unscaledTime + delay; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { if (playing && !paused) { paused = true; pausedAt = Time.unscaledTime; } }
        public void UnPause() { if (paused) { paused = false; started += Time.unscaledTime - pausedAt; } }
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        public static Camera main => Engine.MainCamera;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // This treats every camera as orthographic and unrotated, unlike Unity, which also
            // maps perspective and rotated cameras.
            float unit = orthographicSize * 2f / Screen.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width / 2f) * unit, c.y + (position.y - Screen.height / 2f) * unit, position.z + c.z);
        }
    }

    /// <summary>2D collider: a circle or an axis-aligned box in world space, from the transform's position and scale.</summary>
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        internal struct Shape
        {
            public Vector2 c, h;
            public float r;
        }

        internal Shape World()
        {
            Vector3 s = transform.LossyScale, p = transform.position;
            var scale = new Vector2(Math.Abs(s.x), Math.Abs(s.y));
            float r = RadiusFor(scale);
            // Rotation is ignored: boxes stay axis-aligned here, while Unity rotates 2D colliders
            // with their transform.
            return new Shape { c = new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y), r = r, h = r >= 0 ? new Vector2(r, r) : HalfFor(scale) };
        }

        internal virtual float RadiusFor(Vector2 scale) => -1f;
        internal virtual Vector2 HalfFor(Vector2 scale) => Vector2.zero;

        internal static bool Overlap(Shape a, Shape b)
        {
            if (a.r >= 0 && b.r >= 0) return Vector2.Distance(a.c, b.c) <= a.r + b.r;
            if (a.r >= 0) return BoxCircle(b, a.c, a.r);
            if (b.r >= 0) return BoxCircle(a, b.c, b.r);
            return Math.Abs(a.c.x - b.c.x) <= a.h.x + b.h.x && Math.Abs(a.c.y - b.c.y) <= a.h.y + b.h.y;
        }

        static bool BoxCircle(Shape box, Vector2 p, float r)
        {
            float dx = Math.Max(Math.Abs(p.x - box.c.x) - box.h.x, 0), dy = Math.Max(Math.Abs(p.y - box.c.y) - box.h.y, 0);
            return dx * dx + dy * dy <= r * r;
        }

        internal bool Overlaps(Collider2D o) => Overlap(World(), o.World());
        internal bool Contains(Vector2 p) => Overlap(World(), new Shape { c = p, r = 0 });
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override float RadiusFor(Vector2 scale) => radius * Math.Max(scale.x, scale.y);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 HalfFor(Vector2 scale) => new Vector2(size.x * scale.x / 2f, size.y * scale.y / 2f);
    }

    public sealed class CapsuleCollider2D : Collider2D
    {
        internal Vector2 size = new Vector2(0.5f, 1f);
        /// <summary>
        /// Capsules are tested as plain boxes in this stub, without rounded ends, and their size
        /// cannot be set from outside, unlike Unity's public size.
        /// </summary>
        internal override Vector2 HalfFor(Vector2 scale) => new Vector2(size.x * scale.x / 2f, size.y * scale.y / 2f);
    }

    public struct ContactFilter2D
    {
        public ContactFilter2D NoFilter() => this;
    }

    public sealed class Rigidbody2D : Component
    {
        IEnumerable<Collider2D> Own => go.components.OfType<Collider2D>().Where(c => c.enabledValue);

        public bool OverlapPoint(Vector2 point) => Own.Any(c => c.Contains(point));

        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(Engine.Colliders().Where(o => o.go != go && Own.Any(c => c.Overlaps(o))));
            return results.Count;
        }
    }
}
