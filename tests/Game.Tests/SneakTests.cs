/*
 * Each test calls Start, then alternates scripted input and waits sent through Run with assertions
 * on the pony, a guard, the knee control and the box meter. Run blocks advance the simulation, so
 * every assertion depends on the total wait before it. Get reads the member of an object by the
 * name given, and Find and Guard look up scene objects.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.UI;
using Xunit;

public class SneakTests : Play
{
    [Fact]
    public void CrouchingGoesLowQuietAndUnseenAtRange()
    {
        Start();
        var pony = Find<PlayerControl>();
        var body = pony.GetComponent<Rigidbody>();
        var guard = Guard("Guard1");
        var eyes = guard.GetComponentInChildren<FieldOfVision>();
        var knee = Find<KneeBendControl>();
        Run("wait 0.1");
        Vector3 goal = pony.GetComponent<HoovesManager>().Hooves[0].GoalPoint.parent.localPosition;
        Run("press Crouch", "wait 3", "release Crouch");
        Assert.True(pony.isCrouch);
        Assert.Equal(35, Get<float>(pony, "UpForce"), 0);
        Assert.InRange(pony.transform.position.y, 0.6f, 1.2f);
        Assert.Equal(goal + new Vector3(0.5f, 0, 0.5f), pony.GetComponent<HoovesManager>().Hooves[0].GoalPoint.parent.localPosition);
        Assert.True(knee.lock01);
        Assert.Equal(0.1f, Get<TwoBoneIKConstraint>(knee, "Shoulder").weight, 3);

        // Holding Vertical for 15 seconds walks the crouched pony toward the guard; it must end 42
        // to 50 units from the guard's eyes yet be neither seen nor heard.
        Run("axis Vertical 1", "wait 15");
        Assert.InRange(Speed(body), 0.5f, 2.5f);
        Run("axis Vertical 0", "wait 1");
        float distance = Vector3.Distance(pony.transform.position, eyes.transform.position);
        Assert.InRange(distance, 42, 50);
        Assert.False(eyes.IsView);
        Assert.Equal(0, Get<int>(guard, "hearing"));
        // The volume is compared to three decimal places, so any quieter or louder crouch step
        // sound fails.
        Assert.Equal(0.3f, pony.GetComponent<HoovesManager>().Hooves[1].GetComponent<AudioSource>().volume, 3);

        // A second Crouch press toggles crouch off at the same distance, and the guard then sees
        // the pony, so the earlier IsView false hinged on crouching.
        Run("press Crouch", "wait 1.5");
        Assert.False(pony.isCrouch);
        Assert.False(knee.lock01);
        Assert.True(eyes.IsView);
        Assert.True(Get<bool>(guard, "See"));
    }

    [Fact]
    public void LeapPouncesForwardThenSneaks()
    {
        Start();
        var pony = Find<PlayerControl>();
        // The fist collider is expected to be enabled only while the Leap flag is set.
        var fist = Get<Collider>(pony, "FistCollider");
        Run("press Leap", "wait 0.1");
        Assert.True(pony.GetComponent<Animator>().GetBool("Leap"));
        Assert.True(fist.enabled);
        Assert.True(Speed(pony.GetComponent<Rigidbody>()) > 30);
        Assert.True(pony.isCrouch);
        Assert.True(Get<Rig>(pony, "HoovesRig").weight < 0.1f);
        // After 0.8 seconds in total, both the Leap flag and the fist collider must be off; the
        // 0.2 seconds after that let the hooves rig weight reach 1 while crouch stays on.
        Run("wait 0.7");
        Assert.False(pony.GetComponent<Animator>().GetBool("Leap"));
        Assert.False(fist.enabled);
        Run("wait 0.2");
        Assert.True(Get<Rig>(pony, "HoovesRig").weight >= 1);
        Assert.True(pony.isCrouch);
    }

    [Fact]
    public void BoxHidesFromTheAlarmUntilAGuardBumpsItThenCoolsDown()
    {
        Start();
        var pony = Find<PlayerControl>();
        var box = Get<GameObject>(pony, "Box");
        var boxImg = Get<Image>(pony, "BoxImg");
        var guard = Guard("Guard1");
        Run("press Box", "wait 0.1", "release Box");
        Assert.True(pony.inBox && box.activeSelf && pony.isCrouch);
        Assert.False(Get<GameObject>(pony, "Hair").activeSelf || Get<GameObject>(pony, "Tail").activeSelf);
        Run("press Box", "wait 0.1", "release Box");
        Assert.False(pony.inBox || box.activeSelf);
        Assert.True(Get<GameObject>(pony, "Hair").activeSelf);
        Run("press Box", "wait 0.1", "release Box");

        Run("axis Vertical 1", "wait 20", "axis Vertical 0");
        Assert.True(guard.GetComponentInChildren<FieldOfVision>().IsView);
        Assert.True(pony.inBox);
        // Within the field of vision, See stays false while the pony is in the box.
        Assert.False(Get<bool>(guard, "See"));
        float before = Vector3.Distance(guard.transform.position, pony.transform.position);
        Run("wait 2");
        Assert.True(Vector3.Distance(guard.transform.position, pony.transform.position) < before - 2, "he walks up to the box");

        // Steps at most 1200 frames, stopping once the guard's bump ends inBox.
        for (int i = 0; i < 20 * 60 && pony.inBox; i++) Host.Step();
        Assert.False(pony.inBox || box.activeSelf);
        Assert.Single(GameObject.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "Puff(Clone)");
        Assert.True(boxImg.fillAmount < 0.1f);
        Assert.Equal(new Color(253f / 255, 181f / 255, 149f / 255), boxImg.color);
        float start = Time.time;
        Run("wait 5");
        Assert.DoesNotContain(GameObject.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "Puff(Clone)");
        Run("press Box", "wait 0.1", "release Box");
        Assert.False(pony.inBox);
        // The meter is expected to refill at elapsed seconds over 30, to one decimal; about 5.1
        // seconds gives about 0.17.
        Assert.Equal((Time.time - start) / 30, boxImg.fillAmount, 1);
    }

    [Fact]
    public void XRayCameraIsOnWhileHeld()
    {
        Start();
        var xray = Get<Camera>(Find<PlayerControl>(), "XRayCamera");
        Run("press XRay", "wait 0.5");
        Assert.True(xray.enabled);
        // The X-ray camera must sit exactly where the main camera is.
        Assert.Equal(Camera.main.transform.position, xray.transform.position);
        Run("release XRay", "wait 0.1");
        Assert.False(xray.enabled);
    }
}
