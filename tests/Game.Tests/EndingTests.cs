/*
 * Plays the real level from Start through scripted input and checks three late-game behaviours.
 * Reaching the goal starts a slowed finale, then a frozen subtitle and a radio line, then a
 * thank-you text whose colour changes, and finally a second load of scene 0 that restores time
 * scale and the pony's position. A pony dropped below the ground is put back either straight above
 * or at a return point. A cinematic camera call slows time, moves the pivot out and brings it
 * back.
 */
using UnityEngine;
using Xunit;

public class EndingTests : Play
{
    [Fact]
    public void ReachingTheMangoPlaysTheFinaleThenTheLevelLoadsAgain()
    {
        Start();
        var thanks = Get<GameObject>(Find<SoundsCtrl>(), "TNX");
        var text = thanks.GetComponent<TMPro.TMP_Text>();
        Run("axis Horizontal 1", "wait 15", "axis Horizontal 0", "axis Vertical 1");
        // Steps at most 3600 frames until the finale line shows, so a pony that never reaches the
        // goal fails on the next assert instead of looping forever.
        for (int i = 0; i < 60 * 60 && !Said("♪ Finale"); i++) Host.Step();
        Run("axis Vertical 0");
        Assert.True(Said("♪ Finale: finale"));
        Assert.True(Time.timeScale < 0.5f);
        Assert.False(Find<GameManager>().Seen);
        Run("wait 0.5");
        Assert.Equal(0, Time.timeScale);
        Assert.Equal("Twilight: You got the mango!", Get<TMPro.TMP_Text>(Find<SoundsCtrl>(), "Subtitle").text);
        Run("wait 2.1");
        Assert.True(Said("♪ WalkieTalkie: Twilight: Come on home.(2)"));
        Run("wait 4");
        Assert.True(thanks.activeSelf);
        Color first = text.color;
        Run("wait 0.5");
        Assert.NotEqual(first.ToString(), text.color.ToString());
        // At this point the log may hold only the load made by Start; a later "scene 0 loaded"
        // entry here would mean the reload came before the thank-you text had played.
        Assert.False(Said("scene 0 loaded") && Host.Lines.FindLastIndex(l => l == "scene 0 loaded") > 1);
        Run("wait 5");
        // Exactly two loads: the one from Start and the reload after the finale.
        Assert.Equal(2, Host.Lines.FindAll(l => l == "scene 0 loaded").Count);
        Assert.Equal(1, Time.timeScale);
        // Precision 1 compares x rounded to one decimal with 0, so the reload has put the pony
        // back at its start.
        Assert.Equal(Vector3.zero.x, Find<PlayerControl>().transform.position.x, 1);
    }

    [Fact]
    public void AFallenBodyIsPutBackOnTheGroundOrAtTheReturnPoint()
    {
        Start();
        var pony = Find<PlayerControl>().transform;
        Run("wait 0.1");
        // Place moves the hooves with the body; y -28 is below the level, and the expected result
        // is the same x and z at y 5.
        Place(new Vector3(10, -28, 20));
        Run("wait 0.05");
        Assert.True(Vector3.Distance(new Vector3(10, 5, 20), pony.position) < 0.1f);
        Assert.True(Said("♪ WalkieTalkie: Twilight: Whoa, careful! Back up you go.(1)"));
        Assert.Equal("Twilight: Whoa, careful! Back up you go.", Get<TMPro.TMP_Text>(Find<SoundsCtrl>(), "Subtitle").text);

        // Out at x 300 the expected result is the return point (0, 3, 0) instead of the spot
        // straight above.
        Place(new Vector3(300, -28, 0));
        Run("wait 0.05");
        Assert.True(Vector3.Distance(new Vector3(0, 3, 0), pony.position) < 0.1f);
    }

    [Fact]
    public void CinematicCameraFliesToTheObjectInSlowMotionAndComesBack()
    {
        Start();
        var pivot = Find<CameraPivotCtrl>().transform;
        // The send command calls CinematicCam with Guard1; one second later time runs at 0.3 and
        // the pivot has flown past z 55.
        Run("wait 0.5", "send CameraPivotCtrl.CinematicCam Guard1", "wait 1");
        Assert.Equal(0.3f, Time.timeScale, 3);
        Assert.True(pivot.position.z > 55);
        Run("wait 3");
        Assert.Equal(1, Time.timeScale);
        Assert.True(pivot.position.z < 2);
    }
}
