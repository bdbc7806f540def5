using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class BriefingTests : Play
{
    /// <summary>
    /// Reads the text currently shown by SoundsCtrl's Subtitle field.
    /// </summary>
    static string Subtitle() => Get<TMP_Text>(Find<SoundsCtrl>(), "Subtitle").text;
    /// <summary>
    /// Walkie-talkie sounds are logged with a "♪ WalkieTalkie" prefix, so counting matching log
    /// lines counts the briefing lines started so far.
    /// </summary>
    static IEnumerable<string> Walkie() => Host.Lines.Where(l => l.StartsWith("♪ WalkieTalkie"));

    [Fact]
    public void BriefingPlaysEachLineWithItsSubtitleAndAskSkipsIt()
    {
        Start();
        // The first line must start between 1.4 s and 1.6 s after the level loads.
        Run("wait 1.4");
        Assert.Empty(Walkie());
        Run("wait 0.2");
        Assert.Equal("Twilight: The mango is past the guards.", Subtitle());
        Run("wait 2.3");
        Assert.Equal("Twilight: Candy them, then ask the way.", Subtitle());
        Run("wait 2.6");
        // At 6.5 s three lines have started, and a Twilight line is still on screen.
        Assert.Equal(3, Walkie().Count());
        Assert.StartsWith("Twilight: ", Subtitle());
        Run("wait 2.3");
        // At 8.8 s the briefing is over, the subtitle is blank and the pitch is back at 1.
        Assert.Equal("", Subtitle());
        var mixer = Get<AudioMixer>(Find<SoundsCtrl>(), "masterMixer");
        Assert.Equal(1f, Get<Dictionary<string, float>>(mixer, "values")["SoundPitch"]);

        Start();
        // Ask during the first line cuts it short. Only one more line follows, and the count is
        // still two 5 s later.
        Run("wait 1.6", "press Ask", "wait 0.1");
        Assert.Equal(2, Walkie().Count());
        Assert.DoesNotContain("mango", Subtitle());
        Run("wait 5");
        Assert.Equal(2, Walkie().Count());
    }

    [Fact]
    public void SettingsPanelTogglesAndItsSliderHalvesTheCameraTurn()
    {
        Start();
        Run("wait 0.1");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        var settings = Get<GameObject>(Find<CameraPivotCtrl>(), "Settings");
        Run("press Escape", "wait 0.1");
        Assert.True(settings.activeSelf);
        // The Escape key has to be released before it can toggle the panel again.
        Run("release Escape", "press Escape", "wait 0.1");
        Assert.False(settings.activeSelf);

        var pivot = Find<CameraPivotCtrl>().transform;
        Run("axis RHorizontal 1", "wait 0.25", "axis RHorizontal 0");
        float full = pivot.eulerAngles.y;
        // At half sensitivity the second 0.25 s turn adds half the first one. For example, 30°
        // then 15° gives 45°, which is 1.5 × the first reading. This holds only while the total
        // stays below the 360° wrap of eulerAngles.
        Run("send CameraPivotCtrl.SettingSensitivity 0.5", "axis RHorizontal 1", "wait 0.25", "axis RHorizontal 0");
        Assert.Equal(full * 1.5f, pivot.eulerAngles.y, 2);

        Run("send SoundsCtrl.OutOfBoundsSay", "wait 0.1");
        Assert.Equal("Twilight: That's out of bounds.", Subtitle());
    }
}
