/*
 * Builds small scenes through the host API instead of loading the level, and drives single game
 * components frame by frame. The first test feeds trigger axes into CustomInput and checks when
 * the down, held and up states turn on and off. The second checks that hooves over different
 * surfaces each log their own footstep sound, and that a hoof logs only one step per landing.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The stand-in's runtime and physics, through the game's own classes in a scene built with the host API.</summary>
public class EngineTests : Play
{
    /// <summary>
    /// Resets the host, registers a builder for scene 0 that stores what it made, loads the scene
    /// and returns the stored object; if loading did not run the builder, the default value comes
    /// back.
    /// </summary>
    static T Scene<T>(System.Func<T> build)
    {
        Host.Reset();
        T made = default;
        Host.RegisterScene(0, () => made = build());
        Host.LoadScene(0);
        return made;
    }

    [Fact]
    public void CustomInputTurnsTriggerAxesIntoDownHeldAndUp()
    {
        var input = Scene(() => Level.New("CustomInput").AddComponent<CustomInput>());
        foreach (string trigger in new[] { "Candy", "Aim" })
        {
            // At 0.2 the trigger stays below the press level, so no state is set; at 0.8 it counts
            // as pressed.
            Host.SetAxis(trigger, 0.2f);
            Host.Step();
            Assert.False(input.GetButton(trigger) || input.GetButtonDown(trigger));
            Host.SetAxis(trigger, 0.8f);
            Host.Step();
            // Down holds only on the first pressed frame and held holds on every frame after it;
            // up holds only on the frame the axis drops to 0.
            Assert.True(input.GetButtonDown(trigger));
            Host.Step();
            Assert.False(input.GetButtonDown(trigger));
            Assert.True(input.GetButton(trigger));
            Host.Step();
            Assert.True(input.GetButton(trigger));
            Host.SetAxis(trigger, 0);
            Host.Step();
            Assert.True(input.GetButtonUp(trigger));
            Assert.False(input.GetButton(trigger));
            Host.Step();
            Assert.False(input.GetButtonUp(trigger));
            // A fresh press right after a release gives down again, and up is cleared on that same
            // frame.
            Host.SetAxis(trigger, 0.8f);
            Host.Step();
            Assert.True(input.GetButtonDown(trigger));
            Assert.False(input.GetButtonUp(trigger));
            Host.SetAxis(trigger, 0);
            Host.Step();
        }
        // Jump has no axis set, so handling the triggers must not mark other buttons as held.
        Assert.False(input.GetButton("Jump"));
    }

    [Fact]
    public void ClopSoundPlaysTheSurfaceUnderTheHoofOncePerLanding()
    {
        var hooves = Scene(() =>
        {
            var textures = Level.Ground();
            Level.New("WoodSurface", null, new Vector3(10, -0.45f, 0)).AddComponent<BoxCollider>();
            Level.New("StoneSurface", null, new Vector3(20, -0.45f, 0)).AddComponent<BoxCollider>();
            // Four hooves sit just above the ground at x -100, 10, 20 and 100. The middle two are
            // over the wood and stone boxes, and the expected sounds are grass, wood, stone and
            // dirt, in that order.
            return new[] { -100f, 10, 20, 100 }.Select(x => Level.Footsteps(Level.New("Hoof", null, new Vector3(x, 0.17f, 0)), textures)).ToArray();
        });
        Host.Step();
        Host.Step();
        // Splitting a line such as "♪ Hoof: wood step" on spaces puts the surface name at index 2.
        Assert.Equal(new[] { "grass", "wood", "stone", "dirt" }, Host.Lines.Where(l => l.StartsWith("♪")).Select(l => l.Split(' ')[2]));
        Host.Lines.Clear();
        // Raising the hoof by 0.2 and then 0.5 must log nothing, and dropping it 0.7 back down
        // must log a single wood step.
        hooves[1].transform.position += Vector3.up * 0.2f;
        Host.Step();
        hooves[1].transform.position += Vector3.up * 0.5f;
        Host.Step();
        Assert.Empty(Host.Lines);
        hooves[1].transform.position += Vector3.down * 0.7f;
        Host.Step();
        Host.Step();
        Assert.Single(Host.Lines, l => l.StartsWith("♪ Hoof: wood step"));
    }
}
