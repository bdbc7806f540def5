// Stand-in for Unity: input, audio, animator, cameras and the other rendering, UI, URP volume,
// Animation Rigging, AI Navigation, Input System and scene-management types that src/ uses.
// Nothing is drawn, heard or animated: each keeps the state the game sets and reads.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Space, Escape, LeftControl, LeftShift, Q, E, Mouse0 }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> held = new HashSet<string>(), pendingDown = new HashSet<string>(), pendingUp = new HashSet<string>();
        static HashSet<string> down = new HashSet<string>(), up = new HashSet<string>();
        public static Vector3 mousePosition { get; internal set; }

        internal static void Reset()
        {
            axes.Clear(); held.Clear(); pendingDown.Clear(); pendingUp.Clear(); down.Clear(); up.Clear();
            mousePosition = Vector3.zero;
        }

        internal static void NextFrame()
        {
            down = new HashSet<string>(pendingDown);
            up = new HashSet<string>(pendingUp);
            pendingDown.Clear();
            pendingUp.Clear();
        }

        /// <summary>
        /// An axis that was never set reads 0 here, while Unity throws for an axis name that is not
        /// set up in its input settings. The button calls below likewise give false where Unity
        /// throws.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;
        public static bool GetButton(string buttonName) => held.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => up.Contains(buttonName);
        public static bool GetKey(KeyCode key) => held.Contains(key.ToString());
        public static bool GetKeyDown(KeyCode key) => down.Contains(key.ToString());
        public static bool GetMouseButtonDown(int button) => down.Contains("Mouse" + button);
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Log(message?.ToString() ?? "Null");
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default) { }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, where Unity reports the size of the current window or display.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor { public static CursorLockMode lockState; }

    public class AudioClip : Object
    {
        int samples, frequency;
        public float length => (float)samples / frequency;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float volumeField = 1;
        public float volume { get => volumeField; set => volumeField = Mathf.Clamp01(value); }
        public float pitch = 1;
        public bool loop;
        public bool playOnAwake = true;
        bool playing;
        float startedAt;

        /// <summary>
        /// The end of play comes from the clip length at normal speed, so pitch does not change it
        /// here, though in Unity a higher pitch ends the clip sooner.
        /// </summary>
        public bool isPlaying => playing && go.activeInHierarchy && clip != null && (loop || Time.unscaledTime - startedAt < clip.length);
        public void Play()
        {
            if (clip == null) return;
            playing = true;
            startedAt = Time.unscaledTime;
            Host.Log($"♪ {name}: {clip.name}");
        }
        public void Stop() => playing = false;
        internal override void OnEnabledByHost() { if (playOnAwake) Play(); }
    }

    public class Animator : Behaviour
    {
        internal readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        internal readonly HashSet<string> triggers = new HashSet<string>();
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public bool GetBool(string name) => bools.TryGetValue(name, out bool b) && b;
        public void SetBool(string name, bool value) => bools[name] = value;
        /// <summary>
        /// Triggers only pile up in this set and nothing consumes them, whereas Unity resets a
        /// trigger once a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
        /// <summary>
        /// A layer that was never set reads 0 here, even layer 0, which Unity keeps at weight 1 as
        /// the base layer.
        /// </summary>
        public float GetLayerWeight(int layerIndex) => weights.TryGetValue(layerIndex, out float w) ? w : 0;
        public void SetLayerWeight(int layerIndex, float weight) => weights[layerIndex] = weight;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public static Camera main => Host.FindAll<Camera>().Find(c => c.enabled && c.tag == "MainCamera");
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2), aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((pos.x / Screen.width * 2 - 1) * tan * aspect, (pos.y / Screen.height * 2 - 1) * tan, 1);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Linear between its keys.</summary>
    public class AnimationCurve
    {
        readonly Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
            return keys[keys.Length - 1].value;
        }
    }

    public class Light : Behaviour { }
    public class Material : Object { public Vector2 mainTextureOffset; }
    public class Texture : Object { public int width, height; }
    public enum TextureFormat { RGB24 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }
        /// <summary>
        /// Copies nothing here; Unity reads the given rectangle of the active render target into
        /// the texture, which Apply then uploads.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class SpriteRenderer : Component { public Color color = Color.white; }
    public class TrailRenderer : Component { public bool emitting = true; }

    public class CanvasGroup : Component
    {
        float alphaField = 1;
        public float alpha { get => alphaField; set => alphaField = Mathf.Clamp01(value); }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        float fill = 1;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : Behaviour { public Texture texture; }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Always stores the value and returns true, whereas Unity returns false for a name the
        /// mixer has not exposed.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Host.RequestScene(sceneBuildIndex);
    }
}

namespace UnityEngine.InputSystem
{
    public class Gamepad
    {
        public static Gamepad current { get; set; }
        /// <summary>
        /// Does nothing here; the Input System sets the pad's rumble motors.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency) { }
    }
}

namespace UnityEngine.AI
{
    /// <summary>Moves its transform straight to the destination (no mesh, so through walls) and stands it on the static ground under it, baseOffset above it.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public float baseOffset;
        Vector3? destination;

        public bool SetDestination(Vector3 target) { destination = target; return true; }

        internal void Step(float dt)
        {
            if (destination is Vector3 d)
            {
                Vector3 to = d - transform.position;
                to.y = 0;
                float dist = to.magnitude;
                if (dist > Math.Max(stoppingDistance, 0.01f))
                {
                    // Turns at once to face the move and goes at full speed from the first step,
                    // while Unity's agent turns at its angular speed and speeds up at its
                    // acceleration.
                    transform.rotation = Quaternion.LookRotation(to, Vector3.up);
                    transform.position += to / dist * Math.Min(speed * dt, dist - stoppingDistance);
                }
            }
            if (Physics.Ground(transform.position + Vector3.up, out RaycastHit ground)) transform.position = ground.point + Vector3.up * baseOffset;
        }
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject { }

    public class VolumeProfile : ScriptableObject
    {
        readonly List<VolumeComponent> components = new List<VolumeComponent>();
        public T Add<T>() where T : VolumeComponent, new()
        {
            var c = new T();
            components.Add(c);
            return c;
        }
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = (T)components.Find(c => c is T);
            return component != null;
        }
    }

    public class Volume : Behaviour { public VolumeProfile profile; }

    public class ClampedFloatParameter
    {
        float v;
        readonly float min, max;
        public ClampedFloatParameter(float value, float min, float max) { this.min = min; this.max = max; this.value = value; }
        public float value { get => v; set => v = Mathf.Clamp(value, min, max); }
    }

    public class MinFloatParameter
    {
        float v;
        readonly float min;
        public MinFloatParameter(float value, float min) { this.min = min; this.value = value; }
        public float value { get => v; set => v = Math.Max(value, min); }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ChromaticAberration : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(0, 0, 1); }
    public class Bloom : VolumeComponent { public MinFloatParameter intensity = new MinFloatParameter(0, 0); }
    public class ColorAdjustments : VolumeComponent { public ClampedFloatParameter saturation = new ClampedFloatParameter(0, -100, 100); }
}

namespace UnityEngine.Animations.Rigging
{
    /// <summary>Keeps its weight; solves nothing.</summary>
    public class Rig : Behaviour { public float weight = 1; }

    public struct TwoBoneIKConstraintData { public Transform root, mid, tip, target; }
    public struct DampedTransformData { public Transform constrainedObject, sourceObject; public float dampPosition, dampRotation; }

    public class TwoBoneIKConstraint : Behaviour
    {
        public float weight = 1;
        TwoBoneIKConstraintData m_Data;
        public ref TwoBoneIKConstraintData data => ref m_Data;
    }

    public class DampedTransform : Behaviour
    {
        public float weight = 1;
        DampedTransformData m_Data;
        public ref DampedTransformData data => ref m_Data;
    }
}
