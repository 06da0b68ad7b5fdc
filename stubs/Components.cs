// Stand-in of the Unity engine's animation, audio, effect and rendering components and assets:
// just what the Welnerix scripts call, keeping plain state. It is not Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public float speed = 1f;
        /// <summary>The controller's layers by index (the host adds more names); GetLayerIndex looks names up here.</summary>
        public List<string> layerNames = new List<string> { "Base Layer" };
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        [NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, string> states = new Dictionary<int, string>();

        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { bool v; bools.TryGetValue(name, out v); return v; }
        public void SetInteger(string name, int value) { ints[name] = value; }
        public int GetInteger(string name) { int v; ints.TryGetValue(name, out v); return v; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float v; floats.TryGetValue(name, out v); return v; }
        /// <summary>A trigger is a bool parameter that stays set until reset.</summary>
        public void SetTrigger(string name) { bools[name] = true; }
        public void ResetTrigger(string name) { bools[name] = false; }

        /// <summary>
        /// Here a layer of -1 is stored as layer 0 and normalizedTime is ignored; Unity treats -1
        /// as the first layer that has a state of that name, and it starts the state at
        /// normalizedTime.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { states[Math.Max(0, layer)] = stateName; }
        /// <summary>
        /// transitionDuration is ignored, so the state switches at once; Unity blends into the new
        /// state over that time.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(stateName, layer); }
        /// <summary>For the host: the state last played on a layer, or null.</summary>
        public string GetCurrentStateName(int layer = 0) { string s; states.TryGetValue(layer, out s); return s; }

        public int GetLayerIndex(string layerName) { return layerNames.IndexOf(layerName); }
        public void SetLayerWeight(int layerIndex, float weight) { if (layerIndex >= 0 && layerIndex < layerNames.Count) weights[layerIndex] = weight; }
        public float GetLayerWeight(int layerIndex)
        {
            float w;
            if (weights.TryGetValue(layerIndex, out w)) return w;
            return layerIndex == 0 ? 1f : 0f;
        }

        /// <summary>The descendant named after the bone (e.g. "Hips"), or null.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string bone = humanBoneId.ToString();
            return GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t != transform && t.name == bone);
        }
    }

    public class Animation : Behaviour
    {
        [NonSerialized] string playing;
        /// <summary>
        /// This always reports true; Unity returns false when the component has no clip of that
        /// name.
        /// </summary>
        public bool Play(string animation) { playing = animation; return true; }
        public bool IsPlaying(string name) { return enabled && playing == name; }
    }

    public sealed class AudioClip : Object
    {
        float m_Length;
        AudioClip() { }
        public float length { get { return m_Length; } }
        /// <summary>A blank placeholder clip of the given length in seconds.</summary>
        public static AudioClip Create(string name, float length) { return new AudioClip { name = name, m_Length = length }; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        [NonSerialized] bool playing;
        [NonSerialized] float startedAt, oneShotsUntil = -1f;

        /// <summary>True from Play until clip.length seconds have passed (while looping, until Stop), or while a one-shot lasts.</summary>
        public bool isPlaying
        {
            get { return (playing && clip != null && (loop || Time.time - startedAt < clip.length)) || Time.time < oneShotsUntil; }
        }

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            playing = clip != null;
            startedAt = Time.time;
        }
        public void Stop() { playing = false; oneShotsUntil = -1f; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            oneShotsUntil = Mathf.Max(oneShotsUntil, Time.time + clip.length);
        }
        void OnDisable() { Stop(); }
    }

    public class ParticleSystem : Component
    {
        [NonSerialized] bool playing;
        [NonSerialized] int count;
        public bool isPlaying { get { return playing; } }
        public int particleCount { get { return count; } }
        public void Play(bool withChildren = true) { foreach (ParticleSystem p in Family(withChildren)) p.playing = true; }
        public void Stop(bool withChildren = true) { foreach (ParticleSystem p in Family(withChildren)) p.playing = false; }
        /// <summary>
        /// The count only grows, because nothing here ages or dies; Unity's emitted particles
        /// expire after their lifetime.
        /// </summary>
        public void Emit(int count) { this.count += count; }
        IEnumerable<ParticleSystem> Family(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
    }

    /// <summary>Unity 5's legacy particle emitter: emit switches continuous emission; Emit() counts one particle.</summary>
    public class ParticleEmitter : Component
    {
        public bool emit = true;
        [NonSerialized] int count;
        public int particleCount { get { return count; } }
        public void Emit() { count++; }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f, range = 10f;
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>World-space box: the MeshFilter's mesh bounds carried through the transform, else a box at the position sized by lossyScale.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null)
                {
                    Vector3 s = transform.lossyScale;
                    return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
                }
                Vector3 a = mesh.bounds.min, b = mesh.bounds.max;
                Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = transform.TransformPoint(new Vector3((i & 1) == 0 ? a.x : b.x, (i & 2) == 0 ? a.y : b.y, (i & 4) == 0 ? a.z : b.z));
                    lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
                    hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = { Vector3.zero, Vector3.forward };
        public float startWidth = 1f, endWidth = 1f;
        public int positionCount { get { return m_Positions.Length; } set { Array.Resize(ref m_Positions, Math.Max(0, value)); } }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return index >= 0 && index < m_Positions.Length ? m_Positions[index] : Vector3.zero; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
    }

    public class Canvas : Behaviour { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Both properties share one Mesh here, unlike Unity, whose mesh getter hands out a copy
        /// owned by this filter.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public sealed class Mesh : Object
    {
        /// <summary>Local-space bounds of the vertices.</summary>
        public Bounds bounds { get; set; }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }
        /// <summary>A blank placeholder sprite.</summary>
        public static Sprite Create(string name) { return new Sprite { name = name }; }
    }

    public class TextAsset : Object
    {
        string m_Text = string.Empty;
        TextAsset() { }
        public TextAsset(string text) { m_Text = text ?? string.Empty; }
        public string text { get { return m_Text; } }
    }
}
