// The program's start: builds the level (or a prototype rig), then runs frames and reads commands,
// one a line, from standard input until it ends. `status` prints what the screen would show.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Main picks the level or a named rig, has Host build it as scene 0, then passes each line of
/// standard input to Command until input ends. Command turns a line into input state, simulated
/// time, a call on a scene component (Send) or a printed report (Status). A line it cannot parse or
/// carry out prints "can't read". Status reads many fields through Host.Get with their names as
/// strings. The rig name stored by Start chooses which of its two reports is printed.
/// </summary>
public static class Program
{
    /// <summary>
    /// Name of the running rig, or null for the level; Status switches on it.
    /// </summary>
    static string rig;

    public static void Main(string[] args)
    {
        // Only the first argument is read, as a rig name.
        string rigName = args.Length > 0 ? args[0] : null;
        // An unknown name lists the valid ones on standard error and sets exit code 1, without
        // building anything.
        if (rigName != null && !Rigs.All.ContainsKey(rigName))
        {
            Console.Error.WriteLine($"no rig {rigName}: the rigs are {string.Join(", ", Rigs.All.Keys)}");
            Environment.ExitCode = 1;
            return;
        }
        Start(rigName);
        // Commands run one per line, in order, until end of input.
        string line;
        while ((line = Console.ReadLine()) != null) Command(line);
    }

    /// <summary>Starts clean and loads scene 0: the level, or the rig of that name.</summary>
    public static void Start(string rigName = null)
    {
        // The rig name is stored before loading so Status can tell the two modes apart.
        rig = rigName;
        Host.Reset();
        // Scene 0's builder is Level.Build, or the named rig's builder from Rigs.All.
        Host.RegisterScene(0, rigName == null ? Level.Build : Rigs.All[rigName]);
        Host.LoadScene(0);
    }

    /// <summary>
    /// Invariant culture, so 0.5 parses with a dot under any system locale. Bad text throws
    /// FormatException, which Command catches.
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>The scene's first active behaviour whose class has that name.</summary>
    static MonoBehaviour Behaviour(string type) => Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None).FirstOrDefault(m => m.GetType().Name == type);

    public static void Command(string line)
    {
        // Splits on spaces with empty pieces dropped, so extra spaces don't shift arguments; "axis
        // Horizontal 1" still gives three words.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            // An empty or blank line returns without output.
            switch (w.Length == 0 ? "" : w[0])
            {
                case "": return;
                // Each known command returns at once. A missing argument, e.g. "wait" alone,
                // throws IndexOutOfRangeException and lands in the catch.
                case "axis": Host.SetAxis(w[1], Number(w[2])); return;
                case "press": Host.Press(w[1]); return;
                case "release": Host.Release(w[1]); return;
                case "mouse": Host.SetMouse(Number(w[1]), Number(w[2])); return;
                case "wait": Host.Run(Number(w[1])); return;
                // send takes Type.Method and at most one argument; any further words are ignored.
                case "send": Send(w[1], w.Length > 2 ? w[2] : null); return;
                case "status": Status(); return;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
        }
        // Reached by an unknown first word or by one of the caught exceptions. Other exception
        // types leave Command and Main's loop.
        Host.Output($"can't read: {line}");
    }

    /// <summary>What a UI or scene event does: calls a public method of the scene's component of that type.</summary>
    static void Send(string target, string arg)
    {
        // Target has the form Type.Method; without a dot, parts[1] throws
        // IndexOutOfRangeException, which Command catches.
        string[] parts = target.Split('.');
        MonoBehaviour b = Behaviour(parts[0]);
        // Only public instance methods are found. A missing component or method, or a method with
        // two or more parameters, becomes an ArgumentException.
        MethodInfo method = b?.GetType().GetMethod(parts[1], BindingFlags.Public | BindingFlags.Instance);
        ParameterInfo[] ps = method?.GetParameters();
        if (method == null || ps.Length > 1) throw new ArgumentException(target);
        object value = null;
        if (ps.Length == 1)
        {
            Type t = ps[0].ParameterType;
            // int and float parameters take the parsed number, converted with rounding, so 2.7 for
            // an int becomes 3. A missing argument makes float.Parse throw ArgumentNullException,
            // which is also an ArgumentException.
            if (t == typeof(float) || t == typeof(int)) value = Convert.ChangeType(Number(arg), t);
            else
            {
                // Any other parameter is resolved from the name of an active scene object. It gets
                // that object's Transform, its GameObject, or the first component of the
                // parameter's type on it or its children, which may be null.
                Transform found = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).FirstOrDefault(x => x.name == arg);
                if (found == null) throw new ArgumentException(arg);
                value = t == typeof(Transform) ? found : t == typeof(GameObject) ? found.gameObject : found.gameObject.GetComponentsInChildren<Component>().FirstOrDefault(t.IsInstanceOfType);
            }
        }
        // An exception inside the called method arrives wrapped and is printed with its type,
        // message and target, instead of ending the program.
        try { method.Invoke(b, ps.Length == 0 ? null : new[] { value }); }
        catch (TargetInvocationException e) { Host.Output($"{e.InnerException.GetType().Name}: {e.InnerException.Message} (in {target})"); }
    }

    static T Find<T>() where T : Object => Object.FindAnyObjectByType<T>();
    /// <summary>
    /// Reads a named field through Host, for the fields Status does not access directly.
    /// </summary>
    static object F(object o, string field) => Host.Get(o, field);
    /// <summary>
    /// Horizontal speed with y dropped, so a velocity of (3, -9, 4) gives 5.
    /// </summary>
    static float Flat(Vector3 v) => new Vector3(v.x, 0, v.z).magnitude;

    /// <summary>
    /// Lists the Animator's bools dictionary as name=value pairs; a missing Animator gives an empty
    /// string.
    /// </summary>
    static string Bools(Animator a) => a == null ? "" : string.Join(" ", ((System.Collections.Generic.Dictionary<string, bool>)F(a, "bools")).Select(kv => $"{kv.Key}={kv.Value}"));

    public static void Status()
    {
        void Out(string s) => Host.Output(s);
        Out($"time {Time.time:F2} s, timeScale {Time.timeScale:F2}");
        // The rig builders make no pony or GameManager, so rigs get their own report and return
        // before the level report.
        if (rig != null)
        {
            // Each rig name is also the class of a component its builder adds, and that
            // component's object is labelled body.
            var body = Behaviour(rig).transform;
            foreach (var rb in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
                Out($"{(rb.transform == body ? "body" : rb.name)}: position {rb.transform.position}, speed {Flat(rb.linearVelocity):F2}, animator {Bools(rb.GetComponent<Animator>())}");
            // A leg here is any behaviour with a property named lerp, whatever its class.
            foreach (var leg in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None).Where(m => m.GetType().GetProperty("lerp") != null))
                Out($"leg {leg.name}: position {leg.transform.position}, lerp {leg.GetType().GetProperty("lerp").GetValue(leg):F2}");
            return;
        }
        // Level report: each Find below expects its object to exist, and a missing one throws
        // NullReferenceException.
        var pony = Find<PlayerControl>();
        var prb = pony.GetComponent<Rigidbody>();
        Out($"pony: position {pony.transform.position}, speed {Flat(prb.linearVelocity):F2}, crouching {pony.isCrouch}, in box {pony.inBox}, aiming {F(pony, "isAim")}, interrogating {F(pony, "interrogation")}, animator {Bools(pony.GetComponent<Animator>())}");
        // Only enabled enemies are listed, which leaves out the dummy's disabled Enemy; sorting by
        // name gives Guard1, Guard2, Guard3.
        foreach (var e in Object.FindObjectsByType<Enemy>(FindObjectsSortMode.None).Where(e => e.enabled).OrderBy(e => e.name))
        {
            // Guard3's EnemyEnd has no agent or face to read, so only its position is printed.
            if (e is EnemyEnd)
            {
                Out($"{e.name} (EnemyEnd): position {e.transform.position}");
                continue;
            }
            var agent = (UnityEngine.AI.NavMeshAgent)F(e, "agent");
            var face = (Material)F(e.GetComponent<FaceCtrl>(), "FaceMat");
            // The only Image under a guard is EatingFill; "-" is printed while it is off.
            var fill = e.GetComponentInChildren<Image>();
            Out($"{e.name}: position {e.transform.position}, sitting {e.isSitting}, interrogated {e.interrogated}, seeing {F(e, "See")}, " +
                $"agent {(agent != null && agent.enabled ? $"on, speed {agent.speed:F1}" : "off")}, face {face.mainTextureOffset}, eating {(fill.enabled ? fill.fillAmount.ToString("F2") : "-")}");
        }
        // The dummy is found by its test component, and sitting is its Animator's Sitting bool.
        var dummy = Find<test>();
        Out($"{dummy.name}: position {dummy.transform.position}, sitting {dummy.GetComponent<Animator>().GetBool("Sitting")}");
        var gm = Find<GameManager>();
        // Reads the three overrides Level added to the volume profile.
        var profile = ((Volume)F(gm, "volume")).profile;
        profile.TryGet(out ChromaticAberration ca);
        profile.TryGet(out Bloom bloom);
        profile.TryGet(out ColorAdjustments color);
        // The target's parent names the guard that holds the interrogation marker.
        var target = (GameObject)F(gm, "InterrogateTarget");
        Out($"GameManager: Seen {gm.Seen}, isEnd {gm.isEnd}, InterrogatedNumber {gm.InterrogatedNumber}, chromatic {ca.intensity.value:F2}, bloom {bloom.intensity.value:F2}, saturation {color.saturation.value:F0}, target {target.transform.parent.name}");
        var camera = Find<CameraPivotCtrl>();
        var pivot = camera.transform;
        // Child 0 of the pivot is the main camera, so offset is its local position.
        Out($"camera: pivot {pivot.position}, yaw {pivot.eulerAngles.y:F1}, pitch {pivot.eulerAngles.x:F1}, offset {pivot.GetChild(0).localPosition}");
        var sounds = Find<SoundsCtrl>();
        string Text(string field) => ((TMPro.TMP_Text)F(sounds, field)).text;
        var grab = pony.GetComponentInChildren<GrabHint>();
        // One entry per direction indicator: its target, opacity and z rotation.
        var indicators = Object.FindObjectsByType<DirectionIndicator>(FindObjectsSortMode.None)
            .Select(d => $"{d.Target?.name} alpha {d.GetComponent<CanvasGroup>().alpha:F2} angle {d.transform.localEulerAngles.z:F0}");
        var battle = (GameObject)F(sounds, "BattleTheme");
        var photo = ((Transform)F(gm, "LastPicture")).GetComponentInChildren<RawImage>();
        Out($"UI: subtitle \"{Text("Subtitle")}\", additional \"{Text("AdditionalSubtitle")}\", grab hint {((Image)F(grab, "hint")).enabled}, interrogate hint {grab.InterrogateHint.enabled}, " +
            $"box fill {((Image)F(pony, "BoxImg")).fillAmount:F2}, indicators [{string.Join("; ", indicators)}], settings {((GameObject)F(camera, "Settings")).activeSelf}, " +
            $"x-ray {((Camera)F(pony, "XRayCamera")).enabled}, thanks {((GameObject)F(sounds, "TNX")).activeSelf}, battle theme {(battle.activeSelf ? "on" : "off")}, " +
            $"last picture {((Transform)F(gm, "LastPicture")).localScale.x:F2}, photo {(photo.texture == null ? "none" : $"{photo.texture.width}x{photo.texture.height}")}");
        // Count of active objects tagged Candy.
        Out($"candies: {GameObject.FindGameObjectsWithTag("Candy").Length}");
    }
}
