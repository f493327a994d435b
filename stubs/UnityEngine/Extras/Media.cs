// Stand-in for Unity's art, sound, camera and effects (UnityEngine: Animator, ParticleSystem, AudioSource, Camera, renderers,
// placeholders, Cursor, Screen, Gizmos), for the game's code only. Nothing is drawn or played aloud; state is kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { public Sprite(string name) { this.name = name; } }
    public class Mesh : Object { public Mesh(string name) { this.name = name; } }
    public class AudioClip : Object
    {
        [SerializeField] private float m_Length = 1f;
        public AudioClip(string name, float length = 1f) { this.name = name; m_Length = length; }
        public float length => m_Length;
    }
    public class Material : Object
    {
        [SerializeField] private Color m_Color = Color.white;
        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name; m_Color = source.m_Color; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[1];
        [NonSerialized] private bool _instanced;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }
        // Reading material(s) gives this renderer its own copies, once, as in Unity.
        public Material material { get { Instance(); return sharedMaterial; } set { sharedMaterial = value; _instanced = true; } }
        public Material[] materials { get { Instance(); return sharedMaterials; } set { sharedMaterials = value; _instanced = true; } }
        private void Instance()
        {
            if (_instanced) return;
            _instanced = true;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    // Nothing is animated: the calls are taken and dropped.
    public class Animator : Behaviour
    {
        public void Play(string stateName) { }
        public void SetFloat(string name, float value) { }
        public void SetTrigger(string name) { }
    }

    /// <summary>
    /// Only None and Callback exist in this stub, unlike Unity, which also has Disable and Destroy
    /// as 1 and 2.
    /// </summary>
    public enum ParticleSystemStopAction { None = 0, Callback = 3 }

    public class ParticleSystem : Component
    {
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Looping = true;
        [SerializeField] private ParticleSystemStopAction m_StopAction;
        [NonSerialized] private bool _playing;
        [NonSerialized] private float _time;
        private static readonly List<ParticleSystem> _running = new List<ParticleSystem>();
        private static readonly List<ParticleSystem> _stopped = new List<ParticleSystem>();

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public float duration { get => _system.m_Duration; set => _system.m_Duration = value; }
            public bool loop { get => _system.m_Looping; set => _system.m_Looping = value; }
            public ParticleSystemStopAction stopAction { get => _system.m_StopAction; set => _system.m_StopAction = value; }
        }

        public MainModule main => new MainModule(this);
        public bool isPlaying => _playing;

        public void Play()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
            {
                if (p._playing) continue;
                p._playing = true;
                p._time = 0f;
                _running.Add(p);
            }
        }

        // The stop action (OnParticleSystemStopped for Callback) follows at the next particle step.
        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
            {
                if (!p._playing) continue;
                p._playing = false;
                _running.Remove(p);
                if (p.m_StopAction != ParticleSystemStopAction.None) _stopped.Add(p);
            }
        }

        // Run each frame before the collision step: advances running systems, ends finished ones, sends stop actions.
        internal static void Step()
        {
            foreach (ParticleSystem p in _running.ToArray())
            {
                if (p == null || !p.gameObject.activeInHierarchy) { p._playing = false; _running.Remove(p); continue; }
                p._time += Time.deltaTime;
                if (!p.m_Looping && p._time >= p.m_Duration) p.Stop(false);
            }
            foreach (ParticleSystem p in _stopped.ToArray())
            {
                _stopped.Remove(p);
                if (p == null || p._playing) continue;
                Stubs.Engine.Send(p.gameObject, "OnParticleSystemStopped");
            }
        }

        internal static void Reset() { _running.Clear(); _stopped.Clear(); }
    }

    public class ParticleSystemForceField : Behaviour { }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [NonSerialized] private float _playingUntil = float.NegativeInfinity;
        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool isPlaying => Time.time < _playingUntil && isActiveAndEnabled;
        public void Play() => _playingUntil = m_Clip == null ? float.PositiveInfinity : Time.time + m_Clip.length;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) _playingUntil = MathF.Max(_playingUntil, Time.time + clip.length);
        }
        public void Stop() => _playingUntil = float.NegativeInfinity;
    }

    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }

        // The first enabled camera (the stand-in has no tags).
        public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.isActiveAndEnabled);

        // Viewport (0..1) to a ray from the camera's position through that point of a 1920x1080 view.
        public Ray ViewportPointToRay(Vector3 position)
        {
            float t = MathF.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((position.x * 2f - 1f) * t * Screen.width / Screen.height, (position.y * 2f - 1f) * t, 1f);
            // The ray starts at the camera's position in this stub, unlike Unity, whose ray starts
            // on the camera's near plane.
            return new Ray(transform.position, transform.rotation * local);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0));
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        internal static void Reset() { lockState = CursorLockMode.None; visible = true; }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920x1080 in this stub, unlike Unity, which gives the actual size of the game's
        /// window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
