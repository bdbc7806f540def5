/*
 * Follows the interrogation chain through the level: candy the first guard, walk up, grab and ask
 * until he names his buddy. Each answer moves GameManager's target indicator to the next guard and
 * raises InterrogatedNumber. Asking again gives a different line and leaves the count as it is.
 * The shared helpers here are reused by BuddyTests and InterrogationAnswerTests. The answer test
 * clears HeKnows, then drags the guard until a Leap breaks the grab.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InterrogationTests : Play
{
    /// <summary>
    /// GameManager's current target; tests compare it with a guard's TargetIndicator child to see
    /// whose turn it is.
    /// </summary>
    static GameObject Target() => Get<GameObject>(Find<GameManager>(), "InterrogateTarget");

    /// <summary>Candies the first guard and walks up to him as he sits.</summary>
    internal static void WalkUpToTheFirstGuard()
    {
        CandyTheFirstGuard();
        // Pushes the right stick opposite to the push in CandyTheFirstGuard for the same 0.016
        // second, which turns the camera back. It then toggles Box and Crouch and walks for 13.2
        // seconds. Everything depends on these exact timings.
        Run("release Aim", "axis RHorizontal -0.9", "axis RVertical -0.6", "wait 0.016", "axis RHorizontal 0", "axis RVertical 0",
            "press Box", "wait 0.1", "release Box", "press Crouch", "wait 0.1", "release Crouch",
            "axis Vertical 1", "wait 13.2", "axis Vertical 0", "wait 15");
    }

    /// <summary>Holding Candy, asks and waits for the answer.</summary>
    internal static void Ask(string guard, string answer)
    {
        // Fails unless the answer line is heard within 8 seconds and the subtitle shows the same
        // text; 2.5 seconds then pass before returning.
        Run("press Ask", "wait 0.1", "release Ask");
        Assert.True(Within(8, () => Said($"♪ {guard}Voice: {answer}")));
        Assert.Equal(answer, Get<TMPro.TMP_Text>(Find<SoundsCtrl>(), "Subtitle").text);
        Run("wait 2.5");
    }

    [Fact]
    public void TheTrailRunsFromTheFirstGuardToTheSecondToTheLast()
    {
        Start();
        Enemy first = Guard("Guard1"), second = Guard("Guard2"), last = Guard("Guard3");
        var pony = Find<PlayerControl>();
        var grab = pony.GetComponentInChildren<GrabHint>();
        Assert.Same(first.transform.Find("TargetIndicator").gameObject, Target());
        WalkUpToTheFirstGuard();
        Assert.True(Get<Image>(grab, "hint").enabled);
        Run("press Candy", "wait 1");
        Assert.False(Get<Image>(grab, "hint").enabled);
        Assert.True(Get<bool>(pony, "interrogation") && first.interrogated);
        Assert.True(grab.InterrogateHint.enabled);
        // While interrogating, hoof 3's ImportantGoal is the guard's mouth; after releasing Candy
        // it goes back to null.
        Assert.Same(first.GetComponentInChildren<EnemyMouth>().transform, Get<Transform>(pony.GetComponent<HoovesManager>().Hooves[3], "ImportantGoal"));

        Ask("Guard1", "Okay, okay! I know where my buddy is!");
        Assert.True(Said("♪ Guard1Voice: pacifier take") && Said("♪ FutureTwilight: Twilight: Where is your buddy?(1)"));
        Assert.True(Said("♪ Guard1Voice: pacifier give"));
        Assert.Same(second.transform.Find("TargetIndicator").gameObject, Target());
        Assert.True(Target().activeSelf);
        Assert.False(first.transform.Find("TargetIndicator").gameObject.activeSelf);
        Assert.Equal(1, Find<GameManager>().InterrogatedNumber);
        Assert.False(Get<GameObject>(second, "Wall").activeSelf);
        // A second ask gives another line and leaves the count at 1.
        Ask("Guard1", "I told you already!");
        Assert.Equal(1, Find<GameManager>().InterrogatedNumber);

        Run("release Candy", "wait 0.1");
        Assert.False(Get<bool>(pony, "interrogation") || first.interrogated || grab.InterrogateHint.enabled);
        Assert.Null(Get<Transform>(pony.GetComponent<HoovesManager>().Hooves[3], "ImportantGoal"));
        Run("press Aim", "wait 0.3");
        // Each try aims at Guard2's mouth again and shoots once, for up to 8 seconds, until a
        // candy lands and he sits.
        Assert.True(Within(8, () =>
        {
            AimAt(second.GetComponentInChildren<EnemyMouth>().transform.position);
            Run("press Candy", "wait 0.1", "release Candy", "wait 0.3");
            return second.isSitting;
        }));

        Run("release Aim");
        AimAt(second.transform.position);
        Run("press LeftControl", "axis Vertical 1");
        // Walks until a point 1.5 m in front of the pony is within 1.5 m of Guard2.
        Assert.True(Within(20, () => Vector3.Distance(pony.transform.TransformPoint(Vector3.forward * 1.5f), second.transform.position) < 1.5f));
        Run("axis Vertical 0", "release LeftControl", "press Candy", "wait 0.5");
        Assert.True(second.interrogated);
        Ask("Guard2", "Okay, okay! I know where my buddy is!");
        Assert.Same(last.transform.Find("TargetIndicator").gameObject, Target());
        Assert.True(Target().activeSelf);
        Assert.Equal(2, Find<GameManager>().InterrogatedNumber);
    }
}

public class InterrogationAnswerTests : Play
{
    [Fact]
    public void AGuardWhoKnowsNothingSaysSoAndIsDraggedUntilTheGrabBreaks()
    {
        Start();
        var first = Guard("Guard1");
        var pony = Find<PlayerControl>();
        // With HeKnows cleared, he answers that he knows nothing, the count stays 0 and Guard2's
        // Wall stays active.
        first.Set("HeKnows", null);
        InterrogationTests.WalkUpToTheFirstGuard();
        Run("press Candy", "wait 1");
        InterrogationTests.Ask("Guard1", "I don't know anything!");
        Assert.Equal(0, Find<GameManager>().InterrogatedNumber);
        Assert.True(Get<GameObject>(Guard("Guard2"), "Wall").activeSelf);

        Vector3 sitting = first.transform.position;
        // Holding back drags him: the pulling sound plays and he moves over 0.5 m. A Leap then
        // breaks the grab within 1 second and leaves the pony more than 6 m away.
        Run("axis Vertical -1");
        Assert.True(Within(20, () => Said("♪ Pulling: pulling")));
        Run("wait 2");
        Assert.True(Vector3.Distance(sitting, first.transform.position) > 0.5f);
        Assert.True(first.interrogated);
        Run("axis Vertical 0", "press Leap");
        Assert.True(Within(1, () => !first.interrogated));
        Assert.False(pony.GetComponentInChildren<GrabHint>().InterrogateHint.enabled);
        Assert.True(Vector3.Distance(pony.transform.position, first.transform.position) > 6);
    }
}
