using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

public class CandyTests : Play
{
    /// <summary>
    /// Counts log lines that contain the text anywhere, not only as a prefix.
    /// </summary>
    static int Lines(string text) => Host.Lines.Count(l => l.Contains(text));

    [Fact]
    public void CandyInTheMouthPutsAGuardToSleepUntilHeHasEatenIt()
    {
        Start();
        var pony = Find<PlayerControl>();
        var shooter = Get<Animator[]>(pony, "CandyShooterAnims");
        // A tap opens the shooter without firing: nothing tagged Candy appears, and the shooter
        // closes again by 0.8 s.
        Run("press Candy", "wait 0.1", "release Candy");
        Assert.Equal(1, Lines("♪ Shooter: shooter open"));
        Assert.True(shooter.All(a => a.GetBool("open")));
        Run("wait 0.8");
        Assert.Equal(1, Lines("♪ Shooter: shooter close"));
        Assert.DoesNotContain(shooter, a => a.GetBool("open"));
        Assert.Empty(GameObject.FindGameObjectsWithTag("Candy"));

        var guard = Guard("Guard1");
        var mouth = guard.GetComponentInChildren<EnemyMouth>().transform;
        CandyTheFirstGuard();
        Assert.Equal(1, Lines("♪ Shooter: candy shot"));
        Assert.Contains("Shoot", Get<System.Collections.Generic.HashSet<string>>(pony.GetComponent<Animator>(), "triggers"));
        Assert.Contains("shoot", Get<System.Collections.Generic.HashSet<string>>(shooter[3], "triggers"));
        Assert.True(guard.isSitting);
        Assert.True(guard.GetComponent<Animator>().GetBool("Sitting"));
        Assert.True(guard.GetComponent<RagdollSystem>().Deactivate);
        Assert.All(guard.GetComponent<HoovesManager>().Hooves, h => Assert.True(h.isFollowingAnimPoint));
        Assert.False(Get<NavMeshAgent>(guard, "agent").enabled);
        Assert.Equal(1, Lines("♪ Guard1Voice: pacifier give"));
        // This is the Satisfied face offset, the same value used in HisFaceShowsHisMoodAndBlinks.
        Assert.Equal(new Vector2(0.6f, -0.335f).ToString(), Get<Material>(guard.GetComponent<FaceCtrl>(), "FaceMat").mainTextureOffset.ToString());
        Assert.Equal("Candy", mouth.GetChild(0).tag);
        var fill = guard.GetComponentInChildren<Image>();
        Assert.True(fill.enabled);
        // The eating bar starts almost full and drains while the guard sits.
        Assert.InRange(fill.fillAmount, 0.97f, 1);

        // After a small downward look, a half-second press does not fire again. A one-second press
        // after a further 0.6 s does.
        Run("axis RVertical -0.6", "wait 0.016", "axis RVertical 0", "press Candy", "wait 0.5", "release Candy");
        Assert.Equal(1, Lines("♪ Shooter: candy shot"));
        Run("wait 0.6", "press Candy", "wait 1", "release Candy");
        Assert.Equal(2, Lines("♪ Shooter: candy shot"));
        // The mouth still holds only the first candy. It is the only Candy-tagged object left, so
        // the second shot's candy is already gone.
        Assert.Equal(1, mouth.childCount);
        Assert.Single(GameObject.FindGameObjectsWithTag("Candy"));

        // About 28 s in, the bar is roughly half empty. By 60 s he has finished, stood up and his
        // mouth is empty.
        Run("wait 28");
        Assert.InRange(fill.fillAmount, 0.45f, 0.6f);
        Run("wait 32");
        Assert.False(guard.isSitting);
        Assert.False(fill.enabled);
        Assert.Equal(0, mouth.childCount);
        // The NavMeshAgent comes back only a few seconds after he stands, not at the same moment.
        Run("wait 3");
        Assert.True(Get<NavMeshAgent>(guard, "agent").enabled);
    }
}

public class CandyNoiseTests : Play
{
    [Fact]
    public void TheFirstGuardInRangeGoesToLookTheOthersTurnAndTheIndoorGuardHearsOnlyIndoorNoise()
    {
        Start();
        Enemy first = Guard("Guard1"), indoor = Guard("Guard2");
        Run("wait 0.5", "press Aim", "wait 0.5");
        // The candy lands near the first guard. The indoor guard must not react, because he hears
        // only indoor noise.
        AimAt(new Vector3(-3, 1, 65.7f));
        Run("press Candy", "wait 1", "release Candy");
        Assert.True(Said("♪ CandySound: candy hit"));
        Assert.False(Said("Guard2Voice"));
        Assert.True(Said("♪ Guard1Voice: Huh?"));
        // Within 2 s he only turns toward the noise. He says none of the suspicious lines yet.
        Run("wait 2");
        Assert.False(Said("Guard1Voice: Hm?") || Said("Guard1Voice: Did something"));
        Assert.InRange(first.transform.eulerAngles.y, 270, 360);

        Run("release Aim", "wait 6", "axis Vertical -1", "wait 7", "axis Vertical 0", "wait 4", "press Aim", "wait 1");
        // Cleared so that the following Said checks see only the second throw.
        Host.Lines.Clear();
        AimAt(new Vector3(0, 0.8f, 62));
        Run("press Candy", "wait 1", "release Candy");
        Assert.True(Said("♪ Guard1Voice: Huh?"));
        Run("wait 2.5");
        Assert.True(Said("♪ Guard1Voice: Hm? Who's there?") || Said("♪ Guard1Voice: Did something move?"));
        Run("wait 6");
        // This time he walks to the noise; z between 44 and 56 means he has left his post.
        Assert.InRange(first.transform.position.z, 44, 56);
        Run("wait 4");
        Assert.True(Said("♪ Guard1Voice: Must have been the wind."));
        Assert.False(Said("Guard2Voice"));

        // Both candies are still lying there. Running to game time 122 s removes the older one and
        // keeps the newer.
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Candy").Length);
        Host.Run(122 - Time.time);
        Assert.Single(GameObject.FindGameObjectsWithTag("Candy"));
    }
}

public class DummyTests : Play
{
    [Fact]
    public void ThePracticeDummySitsWhenACandyEntersItsMouth()
    {
        Start();
        var dummy = Find<test>();
        var mouth = dummy.GetComponentInChildren<EnemyMouth>().transform;
        Run("wait 0.5");
        AimAt(dummy.transform.position);
        Run("axis Vertical 1");
        // Walks forward for up to 60 s until the pony is within 25 m of the dummy.
        Assert.True(Within(60, () => Vector3.Distance(Find<PlayerControl>().transform.position, dummy.transform.position) < 25));
        Run("axis Vertical 0", "wait 6", "press Aim", "wait 1");
        AimAt(mouth.position);
        Run("press Candy", "wait 1", "release Candy");
        Assert.True(dummy.GetComponent<Animator>().GetBool("Sitting"));
        Assert.True(dummy.GetComponent<HoovesManager>().FollowAnimation);
        Assert.True(dummy.GetComponent<RagdollSystem>().Deactivate);
        Assert.Equal("Candy", mouth.GetChild(0).tag);
        Run("wait 2");
        Assert.All(dummy.GetComponent<HoovesManager>().Hooves, h => Assert.True(h.isFollowingAnimPoint));
        // No exception may be logged during the whole run, including while the dummy sits.
        Assert.Equal(0, Host.Exceptions);
    }
}

public class CandyBounceTests : Play
{
    [Fact]
    public void ACandyThatEntersAGuardsCameraAlertsHimAndBouncesOff()
    {
        Start();
        var camera = Guard("Guard1").transform.Find("PhotoRig").Find("Camera");
        Run("wait 0.5", "press Aim", "wait 0.5");
        AimAt(camera.position + Vector3.up * 0.45f);
        Run("press Candy", "wait 0.2");
        var candy = GameObject.FindObjectsByType<Candy>(FindObjectsSortMode.None)[0].GetComponent<Rigidbody>();
        // While in flight the candy ignores gravity. After hitting the guard's camera, gravity
        // switches on and it bounces back toward negative z.
        Assert.False(candy.useGravity);
        Assert.True(candy.linearVelocity.z > 50);
        Run("wait 0.2");
        Assert.True(candy.useGravity);
        Assert.True(Within(1, () => candy.linearVelocity.z < 0));
        Assert.True(Said("♪ Guard1Voice: Huh?(1)"));
    }
}
