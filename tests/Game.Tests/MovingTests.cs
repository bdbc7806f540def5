/*
 * Checks the player's gaits and the camera in the level. Each gait is held for a while, then
 * speed, which hooves start a step together, clop volume, animator state and camera offset are
 * checked. Steps finds new steps by watching each hoof's lerp fall between frames. The camera test
 * turns the pivot, checks that it pulls in in front of a fence, walks along the new direction and
 * checks the pitch stays within limits both ways.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MovingTests : Play
{
    /// <summary>Runs frames and returns, frame by frame, the hooves that began a step.</summary>
    static List<int[]> Steps(HoofControl[] hooves, float seconds)
    {
        var started = new List<int[]>();
        for (int f = 0; f < seconds * 60; f++)
        {
            var before = hooves.Select(h => h.lerp).ToArray();
            Host.Step();
            var now = Enumerable.Range(0, 4).Where(i => hooves[i].lerp < before[i]).ToArray();
            if (now.Length > 0) started.Add(now);
        }
        return started;
    }

    [Fact]
    public void WalksTrotsGallopsAndDropsBackWithTheLegsStepping()
    {
        Start();
        var pony = Find<PlayerControl>();
        var body = pony.GetComponent<Rigidbody>();
        var anim = pony.GetComponent<Animator>();
        var hooves = pony.GetComponent<HoovesManager>().Hooves;
        var camera = Find<CameraPivotCtrl>();
        var clop = hooves[0].GetComponent<AudioSource>();

        // Crouch-walking backwards: one hoof starts at a time, speed is 0.5–2.5 and the clop
        // volume is 0.3.
        Run("press LeftControl", "axis Vertical -1", "wait 2");
        var walk = Steps(hooves, 6);
        Assert.InRange(Speed(body), 0.5f, 2.5f);
        Assert.True(pony.transform.position.z < -3);
        Assert.All(walk, s => Assert.Single(s));
        Assert.Equal(0.3f, clop.volume, 3);

        // Without crouch he trots at 2.5–4, and hooves start in diagonal pairs 0 and 2 or 1 and 3
        // at volume 0.5.
        Run("release LeftControl", "wait 8");
        var trot = Steps(hooves, 3);
        Assert.InRange(Speed(body), 2.5f, 4);
        Assert.All(trot, s => Assert.True(s.SequenceEqual(new[] { 0, 2 }) || s.SequenceEqual(new[] { 1, 3 })));
        Assert.Equal(0.5f, clop.volume, 3);
        Assert.Contains(Host.Lines, l => l.StartsWith("♪ HoofBackRight: dirt step"));

        // Holding Run gallops: the Gallop flag is set, every hoof follows its animation point, the
        // camera offset changes and the volume is 0.8.
        Run("press Run", "wait 14");
        Assert.True(Speed(body) >= 4);
        Assert.True(anim.GetBool("Gallop"));
        Assert.All(hooves, h => Assert.True(h.isFollowingAnimPoint));
        Assert.Equal(new Vector3(0.5f, 0.5f, 3), Get<Vector3>(camera, "camOffset"));
        Assert.Equal(0.8f, clop.volume, 3);
        Assert.InRange(pony.transform.position.y, 1.2f, 2.3f);

        // Letting go of Run returns to a trot, and the camera offset goes back to MainCamOffset.
        Run("release Run", "wait 3");
        Assert.InRange(Speed(body), 2.5f, 4);
        Assert.False(anim.GetBool("Gallop"));
        Assert.All(hooves, h => Assert.False(h.isFollowingAnimPoint));
        Assert.Equal(Get<Vector3>(camera, "MainCamOffset"), Get<Vector3>(camera, "camOffset"));
    }

    [Fact]
    public void CameraTurnsTheWalkingDirectionAndComesInFrontOfAWall()
    {
        Start();
        var pony = Find<PlayerControl>().transform;
        var pivot = Find<CameraPivotCtrl>().transform;
        var cam = pivot.GetChild(0);
        Run("wait 0.5");
        float free = cam.localPosition.magnitude;
        // Full right stick for 0.75 second turns the pivot to 90°, checked to one decimal.
        Run("axis RHorizontal 1", "wait 0.75", "axis RHorizontal 0", "wait 0.5");
        Assert.Equal(90, pivot.eulerAngles.y, 1);
        // The camera ends more than 1 m closer to the pivot than when free.
        Assert.True(cam.localPosition.magnitude < free - 1, "the fence stands between the pivot and the camera's place");
        Assert.True(cam.position.x > -5);

        // Walking forward now follows the camera: x passes 4, z stays within 2 and the pony faces
        // 80–100°.
        Run("axis Vertical 1", "wait 6", "axis Vertical 0");
        Assert.True(pony.position.x > 4);
        Assert.InRange(pony.position.z, -2, 2);
        Assert.InRange(pony.eulerAngles.y, 80, 100);

        // Pitching hard up and then hard down both stop with the view tilted between 0.5 and 0.9.
        Run("axis RVertical 1", "wait 2", "axis RVertical 0");
        Assert.InRange(Mathf.Abs(cam.forward.y), 0.5f, 0.9f);
        Run("axis RVertical -1", "wait 4", "axis RVertical 0");
        Assert.InRange(Mathf.Abs(cam.forward.y), 0.5f, 0.9f);
    }
}
