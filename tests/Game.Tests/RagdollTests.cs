/*
 * Checks pouncing on a guard in the level. A boxed walk, a first Leap and then a second Leap hits
 * Guard1 and plays the crash. He goes limp: the animator is off, the body is non-kinematic, the
 * agent is off and the face shows the dizzy offset. Time briefly freezes while the camera shakes,
 * then he lies low and finally gets back up. A guard already sitting from a candy is not knocked
 * over.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class RagdollTests : Play
{
    [Fact]
    public void APounceKnocksAGuardLimpAndHeRecovers()
    {
        Start();
        var guard = Guard("Guard1");
        var body = guard.GetComponent<Rigidbody>();
        var anim = guard.GetComponent<Animator>();
        var camera = Find<CameraPivotCtrl>().transform.GetChild(0);
        bool froze = false;
        // After the boxed walk, a first Leap press and release must leave the pony not crouching
        // before the pouncing Leap.
        Run("press Box", "wait 0.2", "release Box", "axis Vertical 1", "wait 11", "axis Vertical 0", "wait 3", "press Leap", "wait 1.1", "release Leap");
        Assert.False(Find<PlayerControl>().isCrouch);
        Run("press Leap");
        // Waits at most 150 frames for the crash.
        for (int i = 0; i < 150 && !Said("♪ Crash: crash"); i++) Host.Step();
        Assert.True(Said("♪ Crash: crash"));
        Assert.False(anim.enabled);
        Assert.False(body.isKinematic);
        Assert.True(Get<bool>(guard, "isRagdoll"));
        Assert.False(Get<NavMeshAgent>(guard, "agent").enabled);
        Assert.Equal(new Vector2(0, -0.67f).ToString(), Get<Material>(guard.GetComponent<FaceCtrl>(), "FaceMat").mainTextureOffset.ToString());
        var shake = new System.Collections.Generic.List<Vector3>();
        // Over 30 frames time must hit 0 once and then be back at 1, with the camera taking over
        // five distinct positions; a second shake starts while frozen.
        for (int i = 0; i < 30; i++)
        {
            Host.Step();
            froze |= Time.timeScale == 0;
            shake.Add(camera.localPosition);
            if (i == 3) Find<CameraPivotCtrl>().StartShaking(true); // a second crash while frozen
        }
        Assert.True(froze);
        Assert.Equal(1, Time.timeScale);
        Assert.True(shake.Distinct().Count() > 5);
        Run("wait 1.5");
        // Lying limp, his body sits at y 0.55–0.7 and no hoof follows its animation point.
        Assert.InRange(guard.transform.position.y, 0.55f, 0.7f);
        Assert.DoesNotContain(guard.GetComponent<HoovesManager>().Hooves, h => h.isFollowingAnimPoint);

        // Three seconds later he recovers: animator on, body above 1 and the agent's y equal to
        // RideHeight to two decimals.
        Run("wait 3");
        Assert.True(anim.enabled);
        Assert.False(Get<bool>(guard, "isRagdoll"));
        Assert.True(guard.transform.position.y > 1);
        Assert.Equal(Level.RideHeight, Get<NavMeshAgent>(guard, "agent").transform.position.y, 2);
    }

    [Fact]
    public void ASittingGuardIsNotKnockedOver()
    {
        Start();
        var guard = Guard("Guard1");
        CandyTheFirstGuard();
        Assert.True(guard.isSitting);
        // The same pounce at a sitting guard carries the pony past z 58 with no crash, and leaves
        // him animated.
        Run("release Aim", "press Box", "wait 0.1", "release Box", "press Leap", "wait 1.2", "release Leap", "press Leap", "wait 3");
        Assert.True(Find<PlayerControl>().transform.position.z > 58);
        Assert.False(Said("♪ Crash: crash"));
        Assert.False(Get<bool>(guard, "isRagdoll"));
        Assert.True(guard.GetComponent<Animator>().enabled);
    }
}
