using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

public class AlarmTests : Play
{
    static float Chromatic()
    {
        Get<Volume>(Find<GameManager>(), "volume").profile.TryGet(out ChromaticAberration c);
        return c.intensity.value;
    }

    static float Saturation()
    {
        Get<Volume>(Find<GameManager>(), "volume").profile.TryGet(out ColorAdjustments c);
        return c.saturation.value;
    }

    [Fact]
    public void SeenUpCloseThePonyIsAlarmedPhotographedAndLoses()
    {
        Start();
        var guard = Guard("Guard1");
        var pony = Find<PlayerControl>();
        var anim = guard.GetComponent<Animator>();
        Run("axis Vertical 1");
        Assert.True(Within(20, () => Get<bool>(guard, "See")));
        Run("axis Vertical 0");
        Assert.True(Said("♪ Guard1Voice: There you are!(1)"));
        var face = Get<Material>(guard.GetComponent<FaceCtrl>(), "FaceMat");
        Assert.True(Within(0.5f, () => face.mainTextureOffset.ToString() == new Vector2(0.3f, 0).ToString()));
        var indicator = Find<DirectionIndicator>();
        Assert.Equal(guard.transform, indicator.Target);
        Assert.Equal(new Color(1, 0.5f, 0), indicator.GetComponentInChildren<Image>().color);
        Assert.Equal(guard.GetComponentInChildren<EnemyMouth>().transform, pony.EnemySpoted);
        Assert.True(Within(3, () => Time.timeScale < 0.35f));
        Assert.Equal(0.95f, Get<AudioSource>(Find<SoundsCtrl>(), "RapidAlarm").volume, 2);
        Assert.Equal(8, Get<NavMeshAgent>(Guard("Guard2"), "agent").speed);
        Assert.True(Within(3, () => anim.GetBool("Aim")));
        Assert.True(Within(8, () => Said("♪ PhotoRig: shutter")));
        var rig = guard.transform.Find("PhotoRig");
        Assert.True(rig.GetComponent<LookAtIt>().enabled);
        Assert.True(Vector3.Angle(rig.forward, pony.transform.position - rig.position) < 3);
        Run("wait 0.2");
        Assert.Equal(256, Get<RawImage>(guard, "image").texture.width);
        Assert.Equal(0.1f, Chromatic(), 3);
        Assert.True(Within(8, () => Time.timeScale == 1));

        bool full = false, noir = false;
        Run("axis Vertical 1", "wait 4", "axis Vertical 0");
        Assert.True(Within(30, () =>
        {
            full |= Chromatic() == 1;
            noir |= Saturation() == -100;
            return Find<GameManager>().isEnd;
        }));
        Assert.True(full && noir);
        Assert.Empty(Object.FindObjectsByType<DirectionIndicator>(FindObjectsSortMode.None));
        Assert.True(Within(2, () => Time.timeScale == 0));
        Run("wait 0.1");
        Assert.True(Said("♪ WalkieTalkie: Twilight: They got your picture. Come back.(1)"));
        Run("wait 1");
        Assert.True(Get<Transform>(Find<GameManager>(), "LastPicture").localScale.x > 1);
        Assert.True(Within(3, () => Said("scene 0 loaded") && Host.Lines.Count(l => l == "scene 0 loaded") == 2));
        Assert.True(Said("LOSE"));
        Run("wait 0.1");
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void SpottedFromHisPatrolAndLostHeGallopsToWhereHeSawHer()
    {
        Start();
        var guard = Guard("Guard1");
        Run("wait 0.1");
        var agent = Get<NavMeshAgent>(guard, "agent");
        Place(new Vector3(0, Level.RideHeight, 15));
        Assert.True(Within(1, () => Get<bool>(guard, "See")));
        Assert.True(agent.enabled);
        Run("press Crouch", "wait 0.1", "release Crouch");
        Assert.True(Within(3, () => Get<bool>(guard, "Lost") && !Get<bool>(guard, "See")));
        Assert.Equal(guard.GallopSpeed, agent.speed);
        Assert.True(Within(2, () => guard.transform.position.z < 60));
    }

    [Fact]
    public void ShotsFillTheChromaticThenNoirThenTheEndAndLeftAloneItCools()
    {
        Start();
        var manager = Find<GameManager>();
        Run("wait 0.1");
        manager.GetShot(0.3f);
        manager.GetShot(0.5f);
        Assert.Equal(0.8f, Chromatic(), 3);
        Run("wait 4");
        Assert.Equal(0.8f, Chromatic(), 3);
        Run("wait 2");
        Assert.True(Chromatic() < 0.8f);

        manager.GetShot(1);
        Assert.Equal(1, Chromatic());
        Assert.Equal(0, Saturation());
        manager.GetShot(0.1f);
        Assert.True(Within(1.5f, () => Saturation() == -100));
        Assert.False(manager.isEnd);
        Run("wait 12");
        Assert.Equal(0, Saturation());
        Assert.True(Chromatic() < 0.9f);

        manager.GetShot(1);
        manager.GetShot(0.1f);
        Run("wait 1.5");
        manager.GetShot(0.1f);
        Assert.True(manager.isEnd);
    }

    [Fact]
    public void TheBattleThemePlaysAfterSevenSecondsSeenAndFadesWhenUnseen()
    {
        Start();
        var guard = Guard("Guard1");
        var battle = Get<GameObject>(Find<SoundsCtrl>(), "BattleTheme");
        Run("axis Vertical 1");
        Assert.True(Within(20, () => Get<bool>(guard, "See")));
        Run("axis Vertical 0", "wait 4");
        Assert.False(battle.activeSelf);
        Assert.True(Within(15, () => battle.activeSelf));
        Assert.True(Said("♪ BattleTheme: battle theme"));

        Run("press Aim", "wait 0.5");
        var anim = guard.GetComponent<Animator>();
        Assert.True(Within(6, () => anim.GetBool("Aim")));
        AimAt(guard.transform.position + Vector3.down * 0.45f);
        Run("press Candy", "wait 0.1", "release Candy");
        Assert.True(Within(1, () => !anim.GetBool("Aim")));
        Assert.True(Within(0.6f, () => anim.GetBool("Aim")));
        Run("wait 1");
        AimAt(guard.GetComponentInChildren<EnemyMouth>().transform.position);
        Run("press Candy", "wait 1", "release Candy");
        Assert.True(guard.isSitting);
        float volume = battle.GetComponent<AudioSource>().volume;
        Run("wait 0.5");
        Assert.True(battle.GetComponent<AudioSource>().volume < volume);
        Assert.True(Within(3, () => !battle.activeSelf));
    }
}
