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
}
