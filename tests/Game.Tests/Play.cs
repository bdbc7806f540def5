using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the level (or a rig) as the program does, and plays it by its commands.</summary>
public abstract class Play
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one, and tests run one
    /// at a time because parallelization is off.
    /// </summary>
    protected Play() => Host.Output = null;

    protected static void Start(string rig = null) => Program.Start(rig);

    protected static void Run(params string[] commands)
    {
        foreach (string c in commands) Program.Command(c);
    }

    protected static T Get<T>(object target, string field) => (T)Host.Get(target, field);
    protected static T Find<T>() where T : Object => Object.FindAnyObjectByType<T>();
    protected static Enemy Guard(string name) => Object.FindObjectsByType<Enemy>(FindObjectsSortMode.None).First(e => e.name == name);
    protected static bool Said(string text) => Host.Lines.Any(l => l.Contains(text));
    protected static float Speed(Rigidbody r) => new Vector3(r.linearVelocity.x, 0, r.linearVelocity.z).magnitude;

    /// <summary>Puts the pony somewhere at once, as a test's shortcut for walking there.</summary>
    protected static void Place(Vector3 position)
    {
        var pony = Find<PlayerControl>().transform;
        // The offset is taken before the body moves, so each hoof shifts by the same amount and
        // keeps its place relative to the pony.
        foreach (var hoof in pony.GetComponent<HoovesManager>().Hooves) hoof.transform.position += position - pony.position;
        pony.position = position;
    }

    /// <summary>Runs frames until the condition holds, for at most that many seconds; says whether it held.</summary>
    protected static bool Within(float seconds, System.Func<bool> condition)
    {
        // One step per sixtieth of a second, so 2 seconds gives 120 steps. The condition is
        // checked before every step and once more after the last.
        for (int i = 0; i < seconds * 60; i++, Host.Step())
            if (condition()) return true;
        return condition();
    }

    /// <summary>
    /// Wraps a difference in degrees into [-180, 180). The +540 keeps the left side of the modulo
    /// positive, since C# % keeps the dividend's sign. From 350 to 10: (-340 % 360 + 540) % 360 -
    /// 180 = 20.
    /// </summary>
    static float Delta(float from, float to) => ((to - from) % 360 + 540) % 360 - 180;

    /// <summary>Turns the camera with the right stick, as a player does, until the screen's centre looks at the point.</summary>
    protected static void AimAt(Vector3 point)
    {
        Transform pivot = Find<CameraPivotCtrl>().transform, cam = pivot.GetChild(0);
        for (int i = 0; i < 300; i++)
        {
            Vector3 to = point - cam.position;
            float yaw = Delta(pivot.eulerAngles.y, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
            float pitch = Delta(pivot.eulerAngles.x, -Mathf.Atan2(to.y, new Vector3(to.x, 0, to.z).magnitude) * Mathf.Rad2Deg);
            // Stops within 0.02 degrees on both axes, or after 300 frames if it never gets there.
            if (Mathf.Abs(yaw) < 0.02f && Mathf.Abs(pitch) < 0.02f) break;
            // Proportional stick: full deflection at 2 degrees or more off, half at 1 degree.
            Host.SetAxis("RHorizontal", Mathf.Clamp(yaw / 2, -1, 1));
            Host.SetAxis("RVertical", Mathf.Clamp(-pitch / 2, -1, 1));
            Host.Step();
        }
        // Centring the sticks keeps later frames from turning the camera on.
        Host.SetAxis("RHorizontal", 0);
        Host.SetAxis("RVertical", 0);
    }

    /// <summary>Boxed, the pony walks unseen to 45 m in front of the first guard, aims a little up and right, and shoots one candy into his mouth.</summary>
    protected static void CandyTheFirstGuard() => Run("press Box", "wait 0.2", "release Box", "axis Vertical 1", "wait 11", "axis Vertical 0", "wait 3",
        "press Aim", "wait 0.5", "axis RHorizontal 0.9", "axis RVertical 0.6", "wait 0.016", "axis RHorizontal 0", "axis RVertical 0", "wait 1", "press Candy", "wait 0.5", "release Candy");
}
