/*
 * Drives the level's guards through scripted input and checks the behaviour the test names give.
 * The second guard patrols between two waypoints and waits at each one. Noise makes a guard speak
 * and walk toward it, brings his buddy along, and a louder noise raises the alarm and gallop
 * speed. A guard's field of view is checked at several spots, and a distant sighting leads to
 * suspicion that wears off. Each expression maps to a face texture offset, with a blink.
 * BuddyTests reuses the whole interrogation trail as its setup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class GuardTests : Play
{
    /// <summary>
    /// Compares offsets as printed strings, so every check in this file compares the values as
    /// ToString formats them.
    /// </summary>
    static string Face(Enemy guard) => Get<Material>(guard.GetComponent<FaceCtrl>(), "FaceMat").mainTextureOffset.ToString();

    [Fact]
    public void TheSecondGuardPatrolsHisWaypointsAndWaitsAtEach()
    {
        Start();
        var guard = Guard("Guard2");
        var hooves = guard.GetComponent<HoovesManager>().Hooves;
        Run("wait 0.1");
        var agent = Get<NavMeshAgent>(guard, "agent");
        var visits = new List<(string point, float time)>();
        bool stepped = false;
        // Runs 4800 frames, which is 80 seconds at the 60 frames per second that Within also
        // counts.
        for (int i = 0; i < 60 * 80; i++)
        {
            Host.Step();
            // A hoof's lerp below 1 means it is partway through a step, so this records that the
            // legs moved at least once.
            stepped |= hooves.Any(h => h.lerp < 1);
            // On every frame the guard stays within 0.2 of his NavMeshAgent in the horizontal
            // plane.
            Assert.True(Vector3.Distance(new Vector3(guard.transform.position.x, 0, guard.transform.position.z), new Vector3(agent.transform.position.x, 0, agent.transform.position.z)) < 0.2f);
            foreach (var point in Get<Transform[]>(guard, "Waypoints"))
                if (Vector3.Distance(guard.transform.position, point.position) < 0.05f && (visits.Count == 0 || visits[^1].point != point.position.ToString()))
                    visits.Add((point.position.ToString(), Time.time));
        }
        // Exactly two distinct waypoints are reached, and on failure the message prints the
        // visits.
        Assert.True(visits.Select(v => v.point).Distinct().Count() == 2, string.Join(" ", visits));
        Assert.True(visits.Count >= 3);
        // Each pair of visits in a row is more than 5 seconds apart, which is the wait at each
        // point.
        Assert.All(visits.Zip(visits.Skip(1)), pair => Assert.True(pair.Second.time - pair.First.time > 5));
        Assert.Equal(guard.WalkSpeed, agent.speed);
        Assert.True(stepped);
    }

    [Fact]
    public void NoiseMakesHimStareLookAndCallHisBuddyAndMuchNoiseRaisesHisAlarm()
    {
        Start();
        Enemy first = Guard("Guard1"), second = Guard("Guard2");
        Run("wait 0.2");
        // Moving for 0.1 second at (-25, 55) and then jumping away to z -60 leaves only the noise
        // from that short move.
        Place(new Vector3(-25, Level.RideHeight, 55));
        Run("axis Horizontal -1", "wait 0.1", "axis Horizontal 0");
        Place(new Vector3(-25, Level.RideHeight, -60));
        Assert.True(Said("♪ Guard1Voice: Huh?(1)"));
        Assert.True(Within(0.5f, () => Said("♪ Guard1Voice: Hm? Who's there?(1)") || Said("♪ Guard1Voice: Did something move?(2)")));
        Assert.False(Get<bool>(first, "alarm"));
        var noise = new Vector3(-25, 1.73f, 55);
        float first0 = Vector3.Distance(first.transform.position, noise), second0 = Vector3.Distance(second.transform.position, noise);
        Run("wait 3");
        Assert.True(Vector3.Distance(first.transform.position, noise) < first0 - 1, "he goes to look");
        Assert.True(Vector3.Distance(second.transform.position, noise) < second0 - 1, "his buddy comes too");

        // Second case: a longer move of 0.6 second near (20, 75) raises the alarm and gallop
        // speed. Further noise made while he is alarmed must not repeat his "Huh?" line.
        Start();
        first = Guard("Guard1");
        Run("wait 0.2");
        Place(new Vector3(20, Level.RideHeight, 75));
        Run("axis Horizontal -1", "wait 0.6", "axis Horizontal 0");
        Assert.True(Get<bool>(first, "alarm"));
        Assert.Equal(first.GallopSpeed, Get<NavMeshAgent>(first, "agent").speed);
        int heard = Host.Lines.Count(l => l == "♪ Guard1Voice: Huh?(1)");
        Run("axis Horizontal 1", "wait 0.3", "axis Horizontal 0");
        Assert.Equal(heard, Host.Lines.Count(l => l == "♪ Guard1Voice: Huh?(1)"));
    }

    [Fact]
    public void HeSeesThePonyInHisViewNotThroughTheBushOrAWallAndGrowsSuspiciousFarAway()
    {
        // Each pair is a spot for the pony and whether Guard1's FieldOfVision should report it;
        // the failure message prints the spot.
        foreach (var (place, seen) in new[] { (new Vector3(0, 1.73f, 15), true), (new Vector3(-10.5f, 1.73f, 16), false), (new Vector3(10.5f, 1.73f, 16), true),
            (new Vector3(-40, 1.73f, 62), false), (new Vector3(-3, 1.73f, 62), true) })
        {
            Start();
            Run("wait 0.1");
            Place(place);
            Run("wait 0.05");
            Assert.True(seen == Guard("Guard1").GetComponentInChildren<FieldOfVision>().IsView, place.ToString());
        }

        Start();
        var indoor = Guard("Guard2");
        // Waits up to 15 seconds until Guard2 faces +x with his agent enabled, then puts the pony
        // at x 20 on his line; he must still not see it.
        Assert.True(Within(15, () => indoor.transform.forward.x > 0.9f && Get<NavMeshAgent>(indoor, "agent").enabled));
        Place(new Vector3(20, 1.73f, indoor.transform.position.z));
        Run("wait 0.05");
        Assert.False(indoor.GetComponentInChildren<FieldOfVision>().IsView);

        Start();
        var guard = Guard("Guard1");
        Run("wait 0.1");
        // At z 7 he turns suspicious but does not see, says one of his two lines and shows the Sus
        // offset (0.3, -0.67) from the table in HisFaceShowsHisMoodAndBlinks.
        Place(new Vector3(0, 1.73f, 7));
        Run("wait 0.3");
        Assert.True(Get<bool>(guard, "suspecting"));
        Assert.False(Get<bool>(guard, "See"));
        Assert.True(Said("♪ Guard1Voice: Hm? Who's there?(1)") || Said("♪ Guard1Voice: Did something move?(2)"));
        Assert.Equal(new Vector2(0.3f, -0.67f).ToString(), Face(guard));
        var indicator = Find<DirectionIndicator>();
        float alpha = indicator.GetComponent<CanvasGroup>().alpha;
        Run("wait 0.3");
        // While he stays suspicious, the direction indicator's alpha keeps rising.
        Assert.True(indicator.GetComponent<CanvasGroup>().alpha > alpha);
        // Once the pony is far away he resumes with his agent, says the wind line and ends up
        // below z 12; the indicator then fades and is destroyed, which Unity's == null reports as
        // true.
        Place(new Vector3(0, 1.73f, -80));
        Run("wait 2");
        Assert.True(Get<NavMeshAgent>(guard, "agent").enabled);
        Assert.True(Within(25, () => Said("♪ Guard1Voice: Must have been the wind.(1)")));
        Assert.True(guard.transform.position.z < 12);
        Assert.True(indicator.GetComponent<CanvasGroup>().alpha < 1);
        Assert.True(Within(2, () => indicator == null));
    }

    [Fact]
    public void HisFaceShowsHisMoodAndBlinks()
    {
        Start();
        var guard = Guard("Guard2");
        var face = guard.GetComponent<FaceCtrl>();
        // Expected FaceMat texture offset for each expression.
        var offsets = new Dictionary<FaceCtrl.Expression, Vector2>
        {
            [FaceCtrl.Expression.Calm] = Vector2.zero, [FaceCtrl.Expression.Alarm] = new Vector2(0.3f, 0), [FaceCtrl.Expression.Smug] = new Vector2(0.6f, 0),
            [FaceCtrl.Expression.Satisfied] = new Vector2(0.6f, -0.335f), [FaceCtrl.Expression.Dizzy] = new Vector2(0, -0.67f),
            [FaceCtrl.Expression.Sus] = new Vector2(0.3f, -0.67f), [FaceCtrl.Expression.CryBaby] = new Vector2(0.3f, -0.335f),
        };
        foreach (var kv in offsets)
        {
            // With false the new offset shows within 0.05 second.
            face.ChangeFace(kv.Key, false);
            Run("wait 0.05");
            Assert.Equal(kv.Value.ToString(), Face(guard));
        }
        face.ChangeFace(FaceCtrl.Expression.Satisfied);
        Run("wait 0.05");
        Assert.Equal(offsets[FaceCtrl.Expression.Satisfied].ToString(), Face(guard));
        // The one-argument call to Calm first shows (0, -0.335) and then reaches zero by 0.35
        // second; the same offset comes back within 6.5 seconds, which the test name calls a
        // blink.
        face.ChangeFace(FaceCtrl.Expression.Calm);
        Run("wait 0.05");
        Assert.Equal(new Vector2(0, -0.335f).ToString(), Face(guard));
        Run("wait 0.3");
        Assert.Equal(Vector2.zero.ToString(), Face(guard));
        Assert.True(Within(6.5f, () => Face(guard) == new Vector2(0, -0.335f).ToString()));
    }
}

public class BuddyTests : Play
{
    [Fact]
    public void AGuardWhoSeesHisBuddySittingComesOverAndTakesHisCandy()
    {
        // Runs the whole interrogation test as setup, which leaves both guards sitting and Guard2
        // holding a candy.
        new InterrogationTests().TheTrailRunsFromTheFirstGuardToTheSecondToTheLast();
        Enemy first = Guard("Guard1"), second = Guard("Guard2");
        // After letting go of Candy and jumping the pony out to x 60, the log is cleared so that
        // each later Said check only sees new lines.
        Run("release Candy", "wait 0.1");
        Place(new Vector3(60, Level.RideHeight, 0));
        Host.Lines.Clear();
        Assert.True(second.isSitting && first.isSitting);
        Assert.True(Within(30, () => !first.isSitting));
        Assert.True(Within(10, () => Said("♪ Guard1Voice: Buddy? You napping?(1)")));
        Assert.True(Within(10, () => Said("I help ya bud")));
        Assert.True(Said("♪ Guard1Voice: Gimme that candy, bud.(1)"));
        Assert.True(Vector3.Distance(first.transform.position, second.transform.position) < 6.5f);
        Assert.True(Within(20, () => !second.isSitting));
        // Taking the candy leaves Guard2's mouth with no children, and Guard1 ends up not seeing
        // the pony.
        Assert.Equal(0, second.GetComponentInChildren<EnemyMouth>().transform.childCount);
        Assert.False(Get<bool>(first, "See"));
    }
}
