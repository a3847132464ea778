// Plain stand-in for the Unity engine API: Animator (with a stand-in state setup), audio, particles, renderers,
// materials, meshes, cameras, lights and the other media classes the scripts touch. Nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public partial struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public partial class Animator : Behaviour
    {
        // Stand-in state setup: a state has a name, a length in seconds, an optional float parameter used as its
        // speed multiplier, and its StateMachineBehaviours. The first state added is the default one.
        [Serializable]
        internal class State
        {
            public string name, speedParameter;
            public float length;
            public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
            public int shortHash, fullHash;
        }

        internal class Transition
        {
            public string from, to;
            public Func<Animator, bool> condition;
        }

        internal List<State> states = new List<State>();
        internal List<Transition> transitions = new List<Transition>();
        internal Dictionary<int, object> parameters = new Dictionary<int, object>();
        internal HashSet<int> triggers = new HashSet<int>();
        [NonSerialized] State current, pending;
        [NonSerialized] float time, pendingTime;
        public float speed = 1f;

        public void AddState(string name, float length = 1f, string speedParameter = null, params StateMachineBehaviour[] behaviours)
        {
            states.Add(new State
            {
                name = name, length = length, speedParameter = speedParameter, behaviours = behaviours.ToList(),
                shortHash = StringToHash(name), fullHash = StringToHash("Base Layer." + name)
            });
        }

        /// Stand-in: moves from state `from` (null = any) to `to` on the first update where the condition holds;
        /// taking a transition clears the triggers set so far.
        public void AddTransition(string from, string to, Func<Animator, bool> condition) =>
            transitions.Add(new Transition { from = from, to = to, condition = condition });

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => parameters.TryGetValue(id, out object v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => parameters.TryGetValue(id, out object v) && v is int i ? i : 0;
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => (parameters.TryGetValue(id, out object v) && v is bool b && b) || triggers.Contains(id);
        public void SetTrigger(string name) => triggers.Add(StringToHash(name));
        /// <summary>
        /// Does nothing here. In Unity it ends the Animator's recorder playback mode.
        /// </summary>
        public void StopPlayback() { }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            State s = states.FirstOrDefault(x => x.fullHash == stateNameHash || x.shortHash == stateNameHash);
            if (s == null) { Debug.LogWarning("Animator.Play: state could not be found"); return; }
            pending = s;
            pendingTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            State s = current ?? states.FirstOrDefault();
            if (s == null) return new AnimatorStateInfo();
            return new AnimatorStateInfo
            {
                fullPathHash = s.fullHash, normalizedTime = current == null ? 0 : time
            };
        }

        // Re-enabling resets to the default state (parameters kept).
        internal override void EngineEnable() { current = null; pending = null; }

        internal override void OnCloned()
        {
            foreach (State s in states) s.behaviours = s.behaviours.Select(b => Instantiate(b)).ToList();
            current = pending = null;
        }

        void Enter(State s, float t)
        {
            if (current != null)
            {
                AnimatorStateInfo old = GetCurrentAnimatorStateInfo(0);
                foreach (StateMachineBehaviour b in current.behaviours) b.OnStateExit(this, old, 0);
            }
            current = s;
            time = t;
            AnimatorStateInfo info = GetCurrentAnimatorStateInfo(0);
            foreach (StateMachineBehaviour b in s.behaviours) b.OnStateEnter(this, info, 0);
        }

        /// Advances the current state's normalizedTime by dt * speed (* its speed parameter) / length.
        public void Update(float deltaTime)
        {
            if (states.Count == 0) return;
            bool entered = false;
            if (current == null && pending == null) pending = states[0];
            if (pending != null) { State p = pending; pending = null; Enter(p, pendingTime); pendingTime = 0; entered = true; }
            Transition tr = transitions.FirstOrDefault(x => (x.from == null || x.from == current.name) && x.to != current.name && x.condition(this));
            if (tr != null)
            {
                triggers.Clear();
                Enter(states.First(s => s.name == tr.to), 0);
                entered = true;
            }
            float mult = current.speedParameter == null ? 1f : GetFloat(current.speedParameter);
            if (current.length > 0) time += deltaTime * speed * mult / current.length;
            if (!entered)
            {
                AnimatorStateInfo info = GetCurrentAnimatorStateInfo(0);
                foreach (StateMachineBehaviour b in current.behaviours.ToList()) b.OnStateUpdate(this, info, 0);
            }
        }
    }

    public partial class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public partial class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, minDistance = 1f, maxDistance = 500f;
        public bool loop, playOnAwake = true;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float position;
        public bool isPlaying => playing && !paused;

        public void Play() { if (clip == null) return; playing = true; paused = false; position = 0; }
        public void Stop() { playing = false; paused = false; position = 0; }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() { paused = false; }

        internal override void EngineEnable() { if (playOnAwake && clip != null && !playing) Play(); }
        internal override void EngineDisable() { playing = false; }

        // Plays in real time: a clip ends after its length at this pitch, unless it loops.
        internal void Advance(float dt)
        {
            if (!enabled) return;
            if (!playing || paused || clip == null) return;
            position += dt * pitch;
            if (position >= clip.length)
            {
                if (loop && clip.length > 0) position %= clip.length;
                else { playing = false; position = 0; }
            }
        }
    }

    public partial class ParticleSystem : Component
    {
        [NonSerialized] bool playing;
        /// <summary>
        /// Stays true from Play until Stop here, because nothing counts down a duration. In Unity a
        /// non-looping system stops playing by itself once its duration has run and its particles
        /// are gone.
        /// </summary>
        public bool isPlaying => playing;
        IEnumerable<ParticleSystem> Tree(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren = true) { foreach (ParticleSystem p in Tree(withChildren)) p.playing = true; }
        public void Stop(bool withChildren = true) { foreach (ParticleSystem p in Tree(withChildren)) p.playing = false; }
        /// <summary>
        /// Does nothing here, because this stub keeps no particles. Unity's Clear removes every
        /// live particle.
        /// </summary>
        public void Clear(bool withChildren = true) { }
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        public static int globalMaximumLOD = int.MaxValue;
        /// <summary>
        /// Any name gives a shader here, created on the first request and cached after that.
        /// Unity's Shader.Find returns null when no shader has that name, so null handling after
        /// Find never runs against this stub.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public int renderQueue = 2000;
        public Material(Shader shader) { name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            renderQueue = source.renderQueue; name = source.name;
            props = new Dictionary<string, object>(source.props);
        }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string n, Color c) => props[n] = c;
        public Color GetColor(string n) => props.TryGetValue(n, out object v) && v is Color c ? c : Color.white;
        public void SetFloat(string n, float f) => props[n] = f;
        public float GetFloat(string n) => props.TryGetValue(n, out object v) && v is float f ? f : 0f;
    }

    public partial class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        /// <summary>
        /// The getter returns the stored array itself, so writing into it changes the mesh without
        /// recalculating bounds. Unity's Mesh.vertices returns a new copy on each read, and Unity's
        /// uv, colors and triangles, plain fields here, are copying properties too.
        /// </summary>
        public Vector3[] vertices { get { return verts; } set { verts = value; RecalculateBounds(); } }
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public Bounds bounds;
        public void Clear() { verts = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; bounds = new Bounds(); }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        internal Mesh Copy() => new Mesh
        {
            name = name, verts = (Vector3[])verts.Clone(), uv = (Vector2[])uv.Clone(),
            colors = (Color[])colors.Clone(), triangles = (int[])triangles.Clone(), bounds = bounds
        };
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [NonSerialized] bool instanced;
        // Like the engine: the first read of mesh gives this filter its own copy.
        public Mesh mesh
        {
            get { if (!instanced) { sharedMesh = sharedMesh != null ? sharedMesh.Copy() : new Mesh(); instanced = true; } return sharedMesh; }
            set { sharedMesh = value; instanced = true; }
        }
    }

    public partial class Renderer : Component
    {
        internal bool enabledField = true;
        public bool enabled { get { return enabledField; } set { enabledField = value; } }
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] bool instanced;
        public bool isPartOfStaticBatch { get; internal set; }
        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
        // Like the engine: the first read of material(s) gives this renderer its own copies.
        public Material[] materials
        {
            get
            {
                if (!instanced) { sharedMaterials = sharedMaterials.Select(m => m != null ? new Material(m) { name = m.name + " (Instance)" } : null).ToArray(); instanced = true; }
                return (Material[])sharedMaterials.Clone();
            }
            set { sharedMaterials = (Material[])value.Clone(); instanced = true; }
        }
        public Material material
        {
            get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; }
        }
        // World bounds of the object's mesh; without a mesh, a unit cube at the transform (the engine's cube primitive).
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                Mesh m = mf != null ? mf.sharedMesh : null;
                Matrix4x4 w = transform.localToWorldMatrix;
                Bounds local = m != null && m.vertices.Length > 0 ? m.bounds : new Bounds(Vector3.zero, Vector3.one);
                Bounds b = new Bounds(w.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(w.MultiplyPoint3x4(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public partial class MeshRenderer : Renderer { }

    public static partial class Screen
    {
        /// <summary>
        /// These are plain writable fields here. In Unity, Screen.width and Screen.height are
        /// read-only and change through Screen.SetResolution or the window.
        /// </summary>
        public static int width = 1280, height = 720;
    }

    public partial class Camera : Behaviour
    {
        public float fieldOfView = 60f, orthographicSize = 5f;
        public bool orthographic;
        public static Camera main => Scene.LiveComponents<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)Screen.width / Screen.height;

        float HalfHeight(float z) => orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
        Matrix4x4 ToWorld => Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

        // Viewport: (0,0) bottom left, (1,1) top right, z = distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = ToWorld.inverse.MultiplyPoint3x4(p);
            float h = HalfHeight(l.z);
            return new Vector3(l.x / (h * aspect) * 0.5f + 0.5f, l.y / h * 0.5f + 0.5f, l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight(v.z);
            return ToWorld.MultiplyPoint3x4(new Vector3((v.x - 0.5f) * 2f * h * aspect, (v.y - 0.5f) * 2f * h, v.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z));
    }

    public partial class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public partial class LensFlare : Behaviour
    {
        public float brightness = 1f;
    }

    public static partial class RenderSettings
    {
        public static Color ambientSkyColor, ambientEquatorColor, ambientGroundColor;
        public static Material skybox;
    }

    public static partial class StaticBatchingUtility
    {
        // Marks the renderers with meshes under root as statically batched.
        public static void Combine(GameObject staticBatchRoot)
        {
            foreach (MeshRenderer r in staticBatchRoot.GetComponentsInChildren<MeshRenderer>())
                if (r.GetComponent<MeshFilter>() != null) r.isPartOfStaticBatch = true;
        }
    }

    public static partial class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
