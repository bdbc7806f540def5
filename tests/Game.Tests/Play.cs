using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the level (or a rig) as the program does, and plays it by its commands.</summary>
public abstract class Play
{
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

    /// <summary>Boxed, the pony walks unseen to 45 m in front of the first guard, aims a little up and right, and shoots one candy into his mouth.</summary>
    protected static void CandyTheFirstGuard() => Run("press Box", "wait 0.2", "release Box", "axis Vertical 1", "wait 11", "axis Vertical 0", "wait 3",
        "press Aim", "wait 0.5", "axis RHorizontal 0.9", "axis RVertical 0.6", "wait 0.016", "axis RHorizontal 0", "axis RVertical 0", "wait 1", "press Candy", "wait 0.5", "release Candy");
}
