// Stand-in for Unity's animation: nothing moves; the Animator keeps its parameters, the state it was told to play and its speed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash { get { return Animator.StringToHash(name); } }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float started;

        public int shortNameHash { get { return hash; } }
        public int fullPathHash { get { return hash; } }
        public int nameHash { get { return hash; } }
        /// <summary>
        /// Seconds since Play over a fixed length of 1, where Unity gives the fraction of the
        /// state's own length; a layer never played has started 0, so this reads Time.time.
        /// </summary>
        public float normalizedTime { get { return Time.time - started; } }
        public float length { get { return 1f; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == hash; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class Avatar : Object { }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly List<AnimatorControllerParameter> declared = new List<AnimatorControllerParameter>();
        readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

        public float speed { get; set; } = 1f;
        public Avatar avatar { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public bool isInitialized { get { return true; } }
        public int layerCount { get { return 1; } }
        public AnimatorControllerParameter[] parameters { get { return declared.ToArray(); } }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = 23;
                foreach (char c in name) h = h * 31 + c;
                return h;
            }
        }

        /// <summary>
        /// Unity's Animator has no such method; its parameters come from the controller.
        /// </summary>
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            declared.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        /// <summary>
        /// An unset parameter reads as 0 or false with no warning, where Unity warns of one its
        /// controller lacks.
        /// </summary>
        T Get<T>(int id) { object v; return values.TryGetValue(id, out v) && v is T ? (T)v : default(T); }

        public void SetFloat(string name, float value) { values[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { values[id] = value; }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetInteger(string name, int value) { values[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { values[id] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }
        public void SetBool(string name, bool value) { values[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { values[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        /// <summary>
        /// Stays set until ResetTrigger or Rebind, where Unity clears a trigger once a transition
        /// consumes it.
        /// </summary>
        public void SetTrigger(string name) { values[StringToHash(name)] = true; }
        public void SetTrigger(int id) { values[id] = true; }
        public void ResetTrigger(string name) { values.Remove(StringToHash(name)); }
        public void ResetTrigger(int id) { values.Remove(id); }

        public void Play(string stateName) { Play(StringToHash(stateName), 0); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer); }
        public void Play(int stateNameHash) { Play(stateNameHash, 0); }
        public void Play(int stateNameHash, int layer) { states[layer] = new AnimatorStateInfo { hash = stateNameHash, started = Time.time }; }
        public void Play(int stateNameHash, int layer, float normalizedTime) { Play(stateNameHash, layer); }
        /// <summary>
        /// Starts the state at once, with no blend over transitionDuration as in Unity.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer); }
        public void CrossFade(int stateHashName, float transitionDuration, int layer, float normalizedTime) { Play(stateHashName, layer); }
        public bool HasState(int layerIndex, int stateID) { return true; }
        public void Rebind() { values.Clear(); }
        public void Update(float deltaTime) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info;
            return states.TryGetValue(layerIndex, out info) ? info : new AnimatorStateInfo();
        }
    }

    public class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public int length { get { return keys.Length; } }

        public Keyframe this[int index] { get { return keys[index]; } }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // A straight line, where Unity's curve eases in and out with flat tangents.
            return Linear(timeStart, valueStart, timeEnd, valueEnd);
        }

        /// <summary>
        /// Linear between neighbouring keys, where Unity uses each key's tangents; keys (0,0) and
        /// (2,4) give 2 at time 1.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            Keyframe[] sorted = keys.OrderBy(k => k.time).ToArray();
            if (time <= sorted[0].time) return sorted[0].value;
            for (int i = 1; i < sorted.Length; i++)
            {
                if (time <= sorted[i].time)
                {
                    float t = Mathf.InverseLerp(sorted[i - 1].time, sorted[i].time, time);
                    return Mathf.Lerp(sorted[i - 1].value, sorted[i].value, t);
                }
            }
            return sorted[sorted.Length - 1].value;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

        public Color Evaluate(float time)
        {
            GradientColorKey[] k = colorKeys.OrderBy(x => x.time).ToArray();
            if (time <= k[0].time) return k[0].color;
            for (int i = 1; i < k.Length; i++)
            {
                if (time <= k[i].time) return Color.Lerp(k[i - 1].color, k[i].color, Mathf.InverseLerp(k[i - 1].time, k[i].time, time));
            }
            return k[k.Length - 1].color;
        }
    }

    public class ParticleSystem : Component
    {
        bool playing;

        public struct MainModule
        {
            internal ParticleSystem system;

            public Color startColor { get { return system.startColor; } set { system.startColor = value; } }
            public bool loop { get { return system.loop; } set { system.loop = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;

            public bool enabled { get { return system.emitting; } set { system.emitting = value; } }
        }

        internal bool emitting = true;

        public Color startColor { get; set; } = Color.white;
        public float startRotation { get; set; }
        public float duration { get; set; } = 5f;
        public float playbackSpeed { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get { return playing; } }
        public float time { get; set; }
        public MainModule main { get { return new MainModule { system = this }; } }
        public EmissionModule emission { get { return new EmissionModule { system = this }; } }

        public bool IsAlive() { return IsAlive(true); }
        /// <summary>
        /// True only between Play and Stop, where Unity stays true after Stop while emitted
        /// particles live.
        /// </summary>
        public bool IsAlive(bool withChildren) { return playing; }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { playing = true; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { playing = false; }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { time = t; }
        public void Simulate(float t, bool withChildren, bool restart) { time = t; }
    }
}
