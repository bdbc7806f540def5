/*
 * Starts each rig scene by name through Start(rig), then drives it with input commands. Each test
 * checks that its rig moves, hovers within a height band and steps its legs. Rig finds the one
 * object of a type in the scene. LegsUnder checks, over one second, that the feet stay below the
 * body. The last test clicks at screen points and checks what each click pushes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using Xunit;

public class RigTests : Play
{
    /// <summary>
    /// Every rig type is expected only once in its scene, so the first object found is the one
    /// under test.
    /// </summary>
    static T Rig<T>() where T : Object => Find<T>();

    /// <summary>For a second, no hoof (that far below its leg's transform) rises above the body's underside.</summary>
    static void LegsUnder(Transform body, float radius, float hoofBelow, params Component[] legs)
    {
        for (int i = 0; i < 60; i++, Host.Step())
            Assert.All(legs, l => Assert.True(l.transform.position.y - hoofBelow < body.position.y - radius));
    }

    [Fact]
    public void LegManagerTestWalksTrotsAndJumps()
    {
        Start("LegManagerTest");
        var body = Rig<LegManagerTest>().GetComponent<Rigidbody>();
        var legs = Get<System.Collections.Generic.List<LegTest>>(Rig<LegManagerTest>(), "Hooves");
        Run("axis Vertical 0.4", "wait 6");
        // At axis 0.4 the rig moves slowly but does not stand still, and within 2 seconds a leg is
        // partway through a step.
        Assert.InRange(Speed(body), 0.05f, 2.5f);
        Assert.True(Within(2, () => legs.Any(l => l.lerp < 1)));
        Run("axis Vertical 1", "wait 8");
        Assert.True(Speed(body) >= 2.5f);
        Assert.True(body.transform.position.z > 10);
        Assert.InRange(body.transform.position.y, 1.4f, 2.6f);
        // The leg's "up" field is passed as the distance from the leg's transform down to its
        // hoof.
        LegsUnder(body.transform, 0.5f, Get<float>(legs[0], "up"), legs.ToArray());
        // With input off, Space gives upward velocity within 0.05 second.
        Run("axis Vertical 0", "press Space", "wait 0.05");
        Assert.True(body.linearVelocity.y > 0.1f);
    }

    [Fact]
    public void MovingTestHoversAndRunsFasterWithShift()
    {
        Start("MovingTest");
        var body = Rig<MovingTest>().GetComponent<Rigidbody>();
        Run("axis Horizontal 1", "wait 6");
        float trot = Speed(body);
        Assert.InRange(body.transform.eulerAngles.y, 80, 100);
        // Shift adds more than 0.5 to the trot speed while the height stays 1.5–2.3; the damped
        // rotation is read as 1.
        Run("press LeftShift", "wait 10");
        Assert.True(Speed(body) > trot + 0.5f);
        Assert.InRange(body.transform.position.y, 1.5f, 2.3f);
        Assert.Equal(1, Get<DampedTransform>(Rig<MovingTest>(), "damp").data.dampRotation, 2);
    }

    [Fact]
    public void NewLegManagerStepsGallopsAndFollowsItsAnimationEvents()
    {
        Start("NewLegManager");
        var manager = Rig<NewLegManager>();
        var legs = Get<System.Collections.Generic.List<NewLegTest>>(manager, "Hooves");
        Run("axis Vertical 1", "wait 4");
        Assert.True(Within(2, () => legs.Any(l => l.lerp < 1)));
        LegsUnder(manager.transform, 0.5f, 0, legs.ToArray());
        Assert.False(manager.GetComponent<Animator>().GetBool("gallop"));
        Run("press LeftShift", "wait 20");
        Assert.True(manager.GetComponent<Animator>().GetBool("gallop"));
        // The OnAnimLeg event with 0 makes leg 0 follow its AnimTarget, ending within 0.5 of it.
        // OffAnimLeg stops that, and AnimationHop raises the vertical speed.
        Run("send NewLegManager.OnAnimLeg 0", "wait 0.2");
        Assert.True(Get<bool>(legs[0], "followAnim"));
        Assert.True(Vector3.Distance(legs[0].transform.position, Get<Transform>(legs[0], "AnimTarget").position) < 0.5f);
        float up = manager.GetComponent<Rigidbody>().linearVelocity.y;
        Run("send NewLegManager.OffAnimLeg 0", "send NewLegManager.AnimationHop", "wait 0.02");
        Assert.False(Get<bool>(legs[0], "followAnim"));
        Assert.True(manager.GetComponent<Rigidbody>().linearVelocity.y > up);
    }

    [Fact]
    public void NewestHoovesManagerMovesWithTheCameraAndStepsItsLegs()
    {
        Start("NewestHoovesManager");
        // The body is the JustHover object, and its legs come from NewestHoovesManager.
        var body = Rig<JustHover>().transform;
        var hooves = Rig<NewestHoovesManager>().Hooves;
        Run("axis Horizontal 1", "wait 8");
        Assert.True(body.position.x > 5);
        Assert.InRange(body.eulerAngles.y, 60, 120);
        Assert.InRange(body.position.y, 1.2f, 2.4f);
        Assert.True(Within(2, () => hooves.Any(h => h.lerp < 1)));
        LegsUnder(body, 0.6f, 0, hooves);
    }

    [Fact]
    public void AngleTestHoversOnItsPosesAndAClickPushesTheBoxOrItsBody()
    {
        Start("AngleTest");
        // Picks the rigidbody named Box among all rigidbodies.
        var box = GameObject.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None).First(r => r.name == "Box");
        Run("wait 3");
        Assert.InRange(Rig<AngleTest>().transform.position.y, 1.8f, 2.3f);
        // Clicks at three screen points: the first gives the box over 5 z speed, the second takes
        // it past z 6, and the third pushes the AngleTest body past z 0.1.
        Run("mouse 960 540", "press Mouse0", "wait 0.1");
        Assert.True(box.linearVelocity.z > 5);
        Run("release Mouse0", "mouse 100 100", "press Mouse0", "wait 0.5");
        Assert.True(box.transform.position.z > 6);
        Run("release Mouse0", "mouse 24 828", "press Mouse0", "wait 0.5");
        Assert.True(Rig<AngleTest>().transform.position.z > 0.1f);
    }
}
