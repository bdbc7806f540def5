/*
 * Central audio and subtitle controller: other objects call its public methods to play radio
 * lines, enemy voice lines, interrogation replies, weapon and pacifier effects, battle theme and
 * alarm fades, and to set player footstep volume. Subtitle text is a clip's name cut before the
 * first '(', and each of the two subtitle lines has a single pending clear coroutine that is
 * replaced whenever new text is shown. The briefing starts once through StartBreifing and ends in
 * BeCarefulDownThere, either after its last clip or when Ask is pressed once started is set. Most
 * waits use real time, so they keep running while timeScale is 0.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class SoundsCtrl : MonoBehaviour
{
    #region Variables
    [Header("Game over")]
    [SerializeField] private GameObject TNX;

    [Header("Subtitles")]
    [SerializeField] private TMP_Text Subtitle;   
    [SerializeField] private TMP_Text AdditionalSubtitle;
    /// <summary>
    /// Handle of the pending main-subtitle clear; it is stopped and replaced each time new main
    /// text is set, so an older timer cannot blank newer text.
    /// </summary>
    private Coroutine SubCorut;
    /// <summary>
    /// Same role for AdditionalSubtitle, which non-interrogation enemy lines use.
    /// </summary>
    private Coroutine AddSubCorut;
    [Header("Mixer")]
    [SerializeField] private AudioMixer masterMixer;

    #region Interrogation and Other Sounds

    [Header("Interrogation")]
    [SerializeField] private AudioSource RapidAlarm;
    [SerializeField] private AudioSource Shooter;
    [SerializeField] private AudioClip ShooterOpen;
    [SerializeField] private AudioClip ShooterClose;
    [SerializeField] private AudioClip CandyShot;
    [SerializeField] private AudioClip PacifierGive;
    [SerializeField] private AudioClip PacifierTake;
    [SerializeField] private AudioSource CrashSource;
    [SerializeField] private AudioSource PullingSource;
    [SerializeField] private AudioClip[] SusPlayer;
    [SerializeField] private AudioClip[] FindPlayer;
    [SerializeField] private AudioClip[] TakingShots;
    [SerializeField] private AudioClip[] SawBuddy;
    [SerializeField] private AudioClip[] TakeBuddysCandy;
    [SerializeField] private AudioClip[] HuhForNoise;
    [SerializeField] private AudioClip[] Lost;
    [SerializeField] private AudioSource FutureTwilight;
    [SerializeField] private AudioClip[] InterrogationTwi;
    [SerializeField] private AudioClip[] InterrogationNotKnow;
    [SerializeField] private AudioClip[] InterrogationDoKnow;
    [SerializeField] private AudioClip[] InterrogationTold;

    [Header("Battle Theme")]
    [SerializeField] private GameObject BattleTheme;

    [Header("Walkie Talkie")]
    [SerializeField] private AudioSource WalkieTalkie;
    [SerializeField] private AudioClip[] GameOver;
    [SerializeField] private AudioClip[] Briefing;
    [SerializeField] private AudioClip[] BeCarefull;
    [SerializeField] private AudioClip[] Win;
    [SerializeField] private AudioClip[] Fallen;
    [SerializeField] private AudioClip[] OutOfBounds;

    [Header("Finale")]
    [SerializeField] private AudioSource Finale;
    #endregion Interrogation

    // battle theme
    private float BattleThemeVolume;
    /// <summary>
    /// Running fade started by BattleThemeEnd; BattleThemeStart cancels it, and the fade clears it
    /// when it finishes.
    /// </summary>
    private Coroutine BattleThemeBuff;

    // clop sound
    private ClopSound[] playerClopSounds;

    // rapid alarm
    private float RapidAlarmMaxVolume;

    // brefing
    private bool skip = false;
    /// <summary>
    /// Set by BeCarefulDownThere; it stops Update from repeating the skip path every frame.
    /// </summary>
    private bool brifed = false;
    /// <summary>
    /// Briefing coroutine handle; it also keeps StartBreifing from starting a second briefing.
    /// </summary>
    private Coroutine BrieBuff;

    /// <summary>
    /// Chooses the clip pool in EnemySaying; the three Interrogation values use the main subtitle
    /// line instead of the additional one.
    /// </summary>
    public enum EnemyCall
    {
        SusPlayer,
        FindPlayer,
        TakingShots,
        SawBuddy,
        TakeBuddysCandy,
        HuhForNoise,
        Lost,
        InterrogationNotKnow,
        InterrogationDoKnow,
        InterrogationTold
    }
    /// <summary>
    /// Must be true before the Ask button can skip the briefing.
    /// </summary>
    public bool started;
    #endregion Variables
    #region Functions
    void Start()
    {
        // Caches every ClopSound under the first PlayerControl found; PlayerClopSound acts only on
        // this set.
        playerClopSounds = FindAnyObjectByType<PlayerControl>().GetComponentsInChildren<ClopSound>();

        // The alarm's inspector volume becomes the fade maximum, and the alarm starts silent until
        // RapidAlarmMute(false) fades it in.
        RapidAlarmMaxVolume = RapidAlarm.volume;
        RapidAlarm.volume = 0;

        BattleThemeVolume = BattleTheme.GetComponent<AudioSource>().volume;
        BattleTheme.GetComponent<AudioSource>().volume = BattleThemeVolume;
    }

    private void Update()
    {

        // Mixer pitch follows time scale but never drops below 0.3: timeScale 1 gives 1, 0.5 gives
        // 0.8 and 0 gives 0.3.
        masterMixer.SetFloat("SoundPitch", Mathf.Clamp01(Time.timeScale + 0.3f));

        if (started && Input.GetButtonDown("Ask"))
            skip = true;

        // Skipping stops the briefing coroutine and jumps to the closing line; brifed then becomes
        // true, so this runs once.
        if (skip && !brifed)
        {
            StopCoroutine(BrieBuff);
            BeCarefulDownThere();
        }
            
    }

    public void WinSay()
    {
        StartCoroutine(FullWin());
    }

    /// <summary>
    /// Plays the Finale music and each Win radio line in order, shows TNX two seconds after the
    /// last line, then waits out the rest of the Finale clip before loading scene 0. With a 60 s
    /// Finale and Win clips of 10 s and 8 s, fullTime is 10.1 + 8.1 + 2 = 20.2, so the last wait is
    /// 39.8 s.
    /// </summary>
    IEnumerator FullWin()
    {
        Finale.Play();

        float fullTime = 0;

        for (int i = 0; i < Win.Length; i++)
        {
            float DT = Win[i].length + 0.1f;
            fullTime += DT;
            WalkieTalkie.clip = Win[i];
            WalkieTalkie.Play();
            Subs(WalkieTalkie.clip);
            yield return new WaitForSecondsRealtime(DT);
        }

        fullTime += 2f;
        yield return new WaitForSecondsRealtime(2);

        TNX.SetActive(true);

        yield return new WaitForSecondsRealtime(Finale.clip.length - fullTime);

        SceneManager.LoadScene(0);
    }

    public void StartBreifing()
    {
        // The null check keeps repeated calls from starting more than one briefing.
        if(BrieBuff == null)
            BrieBuff = StartCoroutine(FullBriefing());
    }

    private IEnumerator FullBriefing()
    {
        for (int i = 0; i < Briefing.Length; i++)
        {
            float DT = Briefing[i].length + 0.3f;
            WalkieTalkie.clip = Briefing[i];
            WalkieTalkie.Play();

            // Briefing subtitles also drop the name's first character, so a name like "aLine(1)"
            // shows "Line".
            string clip = Briefing[i].name.Substring(1);
            int parenthesisIndex = clip.IndexOf('(');
            if (parenthesisIndex >= 0)
            {
                clip = clip.Substring(0, parenthesisIndex);
            }

            Subtitle.text = clip;
            if (SubCorut != null)
                StopCoroutine(SubCorut);
            // The subtitle lasts 0.2 s longer than the clip plus its 0.3 s gap; the next clip
            // replaces this timer.
            SubCorut = StartCoroutine(SubtitleShow(DT + 0.2f));

            yield return new WaitForSecondsRealtime(DT);
        }

        yield return new WaitForSecondsRealtime(0.3f);
        
        BeCarefulDownThere();
    }

    /// <summary>
    /// Closing briefing line: it marks the briefing done, cuts off any radio line still playing,
    /// and plays one random BeCarefull clip with its subtitle; unlike briefing names, this name
    /// keeps its first character.
    /// </summary>
    private void BeCarefulDownThere()
    {
        brifed = true;

        if(WalkieTalkie.isPlaying)
            WalkieTalkie.Stop();

        int count = UnityEngine.Random.Range(0, BeCarefull.Length);
        WalkieTalkie.clip = BeCarefull[count];
        WalkieTalkie.Play();

        string clip = BeCarefull[count].name;
        int parenthesisIndex = clip.IndexOf('(');
        if (parenthesisIndex >= 0)
            clip = clip.Substring(0, parenthesisIndex);
        Subtitle.text = clip;

        float DT = BeCarefull[count].length;
        if (SubCorut != null)
            StopCoroutine(SubCorut);
        SubCorut = StartCoroutine(SubtitleShow(DT + 0.2f));
    }

    /// <summary>
    /// Same pattern as GameOverSay and FallenSay: a random clip from its pool replaces whatever the
    /// radio is playing, and Subs shows its subtitle.
    /// </summary>
    public void OutOfBoundsSay()
    {
        int count = UnityEngine.Random.Range(0, OutOfBounds.Length);
        WalkieTalkie.clip = OutOfBounds[count];
        WalkieTalkie.Play();
        Subs(WalkieTalkie.clip);
    }

    public void GameOverSay()
    {
        int count = UnityEngine.Random.Range(0, GameOver.Length);
        WalkieTalkie.clip = GameOver[count];
        WalkieTalkie.Play();
        Subs(WalkieTalkie.clip);
    }

    public void FallenSay()
    {
        int count = UnityEngine.Random.Range(0, Fallen.Length);
        WalkieTalkie.clip = Fallen[count];
        WalkieTalkie.Play();
        Subs(WalkieTalkie.clip);
    }

    /// <summary>
    /// Shows the clip name up to the first '(' ("Hold on(3)" shows "Hold on") and clears it 0.2 s
    /// after the clip length.
    /// </summary>
    private void Subs(AudioClip clip)
    {
        string s = clip.name;
        int parenthesisIndex = s.IndexOf('(');
        if (parenthesisIndex >= 0)
            s = s.Substring(0, parenthesisIndex);
        Subtitle.text = s;

        float DT = clip.length;
        if (SubCorut != null)
            StopCoroutine(SubCorut);
        SubCorut = StartCoroutine(SubtitleShow(DT + 0.2f));
    }

    public void BattleThemeStart()
    {
        // A running fade is stopped so it cannot keep lowering the volume or later deactivate the
        // restarted theme.
        if(BattleThemeBuff != null)
        {
            StopCoroutine(BattleThemeBuff);
            BattleThemeBuff = null;
            BattleTheme.SetActive(false);
        }

        BattleTheme.GetComponent<AudioSource>().volume = BattleThemeVolume;
        BattleTheme.SetActive(true);
    }

    public void BattleThemeEnd()
    {
        BattleThemeBuff = StartCoroutine(BattleThemeVolumeDown());
    }

    /// <summary>
    /// Lowers volume by 1% of the stored full volume per step with 0.01 s real-time waits, about
    /// 100 steps from full; each wait lasts at least one frame, so the fade takes longer at low
    /// frame rates.
    /// </summary>
    IEnumerator BattleThemeVolumeDown()
    {
        float volume = BattleTheme.GetComponent<AudioSource>().volume;

        while (volume > 0.0f)
        {
            volume -= BattleThemeVolume * 0.01f;
            BattleTheme.GetComponent<AudioSource>().volume = volume;
            yield return new WaitForSecondsRealtime(0.01f);
        }

        BattleTheme.SetActive(false);
        BattleThemeBuff = null;
    }

    /// <summary>
    /// Plays a random Twilight interrogation line on its own source with the main subtitle, and
    /// returns the clip length so the caller can time what follows.
    /// </summary>
    public float TwiSaying()
    {
        int count = UnityEngine.Random.Range(0, InterrogationTwi.Length);

        if (FutureTwilight.isPlaying)
            FutureTwilight.Stop();
        
        FutureTwilight.clip = InterrogationTwi[count];
        FutureTwilight.Play();

        string clip = InterrogationTwi[count].name;
        int parenthesisIndex = clip.IndexOf('(');
        if (parenthesisIndex >= 0)
        {
            clip = clip.Substring(0, parenthesisIndex);
        }

        Subtitle.text = clip;
        float DT = InterrogationTwi[count].length;
        if (SubCorut != null)
            StopCoroutine(SubCorut);
        SubCorut = StartCoroutine(SubtitleShow(DT + 0.2f));

        return DT;
    }

    /// <summary>
    /// Uses scaled time, unlike most waits here, so a subtitle stays up while timeScale is 0.
    /// </summary>
    IEnumerator SubtitleShow(float SubTime)
    {
        yield return new WaitForSeconds(SubTime);

        Subtitle.text = "";
        SubCorut = null;
    }
    IEnumerator AdditionalSubtitleShow(float SubTime)
    {
        yield return new WaitForSeconds(SubTime);

        AdditionalSubtitle.text = "";
        AddSubCorut = null;
    }

    /// <summary>
    /// Stops the given enemy source, plays a random clip from the pool that call selects, and
    /// returns its length. Interrogation replies go through Subs on the main line; other calls show
    /// on AdditionalSubtitle with its own clear timer.
    /// </summary>
    public float EnemySaying(AudioSource audioSource, EnemyCall call)
    {
        bool SaySub = false;
        
        if (audioSource.isPlaying) 
            audioSource.Stop();

        switch (call)
        {
            case EnemyCall.SusPlayer:
                {
                    int count = UnityEngine.Random.Range(0, SusPlayer.Length);
                    audioSource.clip = SusPlayer[count];
                    audioSource.Play();
                }
                break;

            case EnemyCall.FindPlayer:
                {
                    int count = UnityEngine.Random.Range(0, FindPlayer.Length);
                    audioSource.clip = FindPlayer[count];
                    audioSource.Play();
                }
                break;

            case EnemyCall.TakingShots:
                {
                    int count = UnityEngine.Random.Range(0, TakingShots.Length);
                    audioSource.clip = TakingShots[count];
                    audioSource.Play();
                }
                break;

            case EnemyCall.SawBuddy:
                {
                    int count = UnityEngine.Random.Range(0, SawBuddy.Length);
                    audioSource.clip = SawBuddy[count];
                    audioSource.Play();
                }
                break;

            case EnemyCall.TakeBuddysCandy:
                {
                    int count = UnityEngine.Random.Range(0, TakeBuddysCandy.Length);
                    audioSource.clip = TakeBuddysCandy[count];
                    audioSource.Play();
                }
                break;

            case EnemyCall.HuhForNoise:
                {
                    int count = UnityEngine.Random.Range(0, HuhForNoise.Length);
                    audioSource.clip = HuhForNoise[count];
                    audioSource.Play();
                }
                break;

            case EnemyCall.Lost:
                {
                    int count = UnityEngine.Random.Range(0, Lost.Length);
                    audioSource.clip = Lost[count];
                    audioSource.Play();
                }
                break;

            case EnemyCall.InterrogationNotKnow:
                {
                    int count = UnityEngine.Random.Range(0, InterrogationNotKnow.Length);
                    audioSource.clip = InterrogationNotKnow[count];
                    audioSource.Play();
                    SaySub = true;
                }
                break;

            case EnemyCall.InterrogationDoKnow:
                {
                    int count = UnityEngine.Random.Range(0, InterrogationDoKnow.Length);
                    audioSource.clip = InterrogationDoKnow[count];
                    audioSource.Play();
                    SaySub = true;
                }
                break;

            case EnemyCall.InterrogationTold:
                {
                    int count = UnityEngine.Random.Range(0, InterrogationTold.Length);
                    audioSource.clip = InterrogationTold[count];
                    audioSource.Play();
                    SaySub = true;
                }
                break;
        }

        float DT = audioSource.clip.length;

        if (SaySub)
        {
            Subs(audioSource.clip);
        }
        else
        {
            string clip = audioSource.clip.name;
            int parenthesisIndex = clip.IndexOf('(');
            if (parenthesisIndex >= 0)
            {
                clip = clip.Substring(0, parenthesisIndex);
            }
            AdditionalSubtitle.text = clip;
            if(AddSubCorut != null)
                StopCoroutine(AddSubCorut);
            AddSubCorut = StartCoroutine(AdditionalSubtitleShow(DT + 0.2f));
        }

        return DT;
    }

    /// <summary>
    /// -1 quiets, 0 restores and 1 raises every cached player ClopSound; any other value changes
    /// nothing.
    /// </summary>
    public void PlayerClopSound(int volume = 0)
    {
        switch (volume)
        {
            case -1:
                for (int i = 0; i < playerClopSounds.Length; i++)
                {
                    playerClopSounds[i].Quiet();
                }
                break;

            case 0:
                for (int i = 0; i < playerClopSounds.Length; i++)
                {
                    playerClopSounds[i].Default();
                }
                break;

            case 1:
                for (int i = 0; i < playerClopSounds.Length; i++)
                {
                    playerClopSounds[i].Loud();
                }
                break;
        }
    }

    public void CandyHit(AudioSource audioSource)
    {
        audioSource.Play();
    }
    public void Crash()
    {
        CrashSource.Play();
    }
    public void Pulling()
    {
        // Starts only when not already playing, so repeated calls do not restart the clip.
        if (!PullingSource.isPlaying)
            PullingSource.Play();
    }

    public void EnemyPacifier(AudioSource audioSource, bool give)
    {
        // Stops the enemy's current sound, then plays the give or take pacifier clip on the same
        // source.
        if(audioSource.isPlaying)
            audioSource.Stop();

        if(give)
        {
            audioSource.clip = PacifierGive;
            audioSource.Play();
        }
        else
        {
            audioSource.clip = PacifierTake;
            audioSource.Play();
        }
    }

    /// <summary>
    /// Shots and open/close clicks share the Shooter source, so each one cuts off the previous
    /// sound.
    /// </summary>
    public void ShooterShoot()
    {
        Shooter.clip = CandyShot;
        Shooter.Play();
    }

    public void ShooterClick(bool open)
    {
        if (open)
        {
            Shooter.clip = ShooterOpen;
            Shooter.Play();
        }
        else
        {
            Shooter.clip = ShooterClose;
            Shooter.Play();
        }
    }

    public void RapidAlarmMute(bool mute)
    {
        // mute true fades the alarm out and false fades it in, so the coroutine receives the
        // inverse.
        StartCoroutine(RapidAlarmVolume(!mute));
    }

    /// <summary>
    /// progress climbs by 0.05 every 0.01 s of real time, about 20 steps. Fading in scales volume
    /// up toward the stored maximum; fading out falls three times faster and reaches zero about a
    /// third of the way through.
    /// </summary>
    IEnumerator RapidAlarmVolume(bool enable)
    {
        float progress = 0f;

        while (progress < 1f)
        {
            if (enable)
                RapidAlarm.volume = RapidAlarmMaxVolume * progress;
            else
                RapidAlarm.volume = RapidAlarmMaxVolume * (1 - progress * 3);

            progress += 0.05f;
            yield return new WaitForSecondsRealtime(0.01f);
        }
    }
    #endregion Functions
}
