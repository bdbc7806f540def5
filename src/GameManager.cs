/*
 * Runs the round's alert, damage and ending state. Seen is cleared every FixedUpdate, so it stays
 * true only while it is set again each step; seven seconds of continuous sighting start the battle
 * theme, which ends once sighting stops. Each GetShot raises chromatic aberration and bloom. A
 * shot at full intensity drains color to noir and arms last, after which another shot ends the
 * game, while outlasting the cooldown restores color. The end and win coroutines ramp
 * Time.timeScale to zero on real-time waits; the loss then grows LastPicture and reloads scene 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    [SerializeField]
    GameObject PLAYINEXE;

    public int InterrogatedNumber;

    [SerializeField]
    GameObject InterrogateTarget;

    public bool Seen;
    bool Battle;
    float SeeingTime;

    [SerializeField]
    Transform LastPicture;

    [SerializeField]
    Volume volume;
    ChromaticAberration chromatic;
    Bloom bloom;
    [SerializeField]
    float timeToCool;

    bool last;
    bool end;
    public bool isEnd => end;

    CameraPivotCtrl CameraCtrl;
    SoundsCtrl Sounds;
    // Start is called before the first frame update
    void Start()
    {
        // Time.timeScale carries over across scene loads, and the end sequences leave it at 0, so
        // it is reset here.
        Time.timeScale = 1f;
        CameraCtrl = FindAnyObjectByType<CameraPivotCtrl>();

        Sounds = FindAnyObjectByType<SoundsCtrl>();
        volume.profile.TryGet<ChromaticAberration>(out chromatic);
        volume.profile.TryGet<Bloom>(out bloom);

        // The briefing starts after 1.5 s of scaled time.
        Invoke("StartOfficial", 1.5f);
    }

    // Update is called once per frame
    void Update()
    {
        if (!end)
        {
            if (Seen)
            {
                SeeingTime += Time.deltaTime;
                if (SeeingTime > 7f)
                {
                    Battle = true;
                    Sounds.BattleThemeStart();
                }
            }
            else
            {
                SeeingTime = 0;

                // Battle and its theme end on the first frame that finds Seen false.
                if(Battle)
                {
                    Battle = false;
                    Sounds.BattleThemeEnd();
                }
            }

            // timeToCool counts up to 5. Each hit below full intensity resets it to 0, so decay
            // starts 5 s after such a hit.
            if (timeToCool < 5f) timeToCool += Time.deltaTime;
            else
            {
                // If last is still set when the cooldown completes, no further hit arrived during
                // the noir phase: intensity drops to 0.9 and color returns.
                if (last)
                {
                    last = false;
                    timeToCool = 0;

                    chromatic.intensity.value = 0.9f;
                    StartCoroutine(NoirDeactive());
                }
                if (chromatic.intensity.value > 0f)
                {
                    // Decays 0.1 per second, so from 0.9 it takes 9 s to reach 0; bloom mirrors
                    // chromatic.
                    chromatic.intensity.value -= Time.deltaTime / 10f;
                    bloom.intensity.value = chromatic.intensity.value;
                }
            }
        }
    }

    void FixedUpdate()
    {
        Seen = false;
    }
    void StartOfficial()
    {
        Sounds.started = true;
        Sounds.StartBreifing();
    }
    public void WinTheGame()
    {
        // Stops any noir coroutine first, so it cannot keep changing saturation or set last during
        // the win sequence.
        StopAllCoroutines();
        StartCoroutine(ToTheWin());
    }

    public void SetInterrogateTarget(GameObject newTarget)
    {
        // The current target is hidden before the swap, so the field must already hold an object.
        InterrogateTarget.SetActive(false);
        InterrogateTarget = newTarget;
        InterrogateTarget.SetActive(true);
    }

    public void GetShot(float effective)
    {
        if (!end)
        {
            // A hit while last is armed ends the game. The DirectionIndicator objects are
            // destroyed, and the intensity code below still runs.
            if (last)
            {
                StopAllCoroutines();
                end = true;

                DirectionIndicator[] indicators = FindObjectsByType<DirectionIndicator>(FindObjectsSortMode.None);
                foreach (DirectionIndicator indic in indicators)
                {
                    Destroy(indic.gameObject);
                }

                StartCoroutine(ToTheEnd());
            }

            // effective is added to both intensities. For example, three hits of 0.4 from 0 reach
            // 1.2, and the next hit starts the noir phase.
            if (chromatic.intensity.value < 1f)
            {
                timeToCool = 0f;

                chromatic.intensity.value += effective;
                bloom.intensity.value += effective;
            }
            else
            {
                StartCoroutine(NoirActive());
            }
        }
    }

    IEnumerator NoirActive()
    {
        ColorAdjustments colorAdjustments;
        volume.profile.TryGet<ColorAdjustments>(out colorAdjustments);

        // Saturation drops 100 per second of scaled time, about one second from 0 to -100.
        while (colorAdjustments.saturation.value > -100)
        {
            colorAdjustments.saturation.value -= Time.deltaTime * 100;
            yield return null;
        }

        last = true;
        // Starting at -5 means the cooldown must count 10 s before the noir is lifted.
        timeToCool = -5;
    }

    IEnumerator NoirDeactive()
    {
        ColorAdjustments colorAdjustments;
        volume.profile.TryGet<ColorAdjustments>(out colorAdjustments);

        while (colorAdjustments.saturation.value < 0)
        {
            colorAdjustments.saturation.value += Time.deltaTime * 100;
            yield return null;
        }
        colorAdjustments.saturation.value = 0;
    }

    IEnumerator ToTheEnd()
    {
        Sounds.BattleThemeEnd();
        // Time scale drops 0.02 per real-time step, reaching 0 after 50 steps, and camera
        // sensitivity follows it. Real-time waits are needed because scaled time stops.
        while (Time.timeScale > 0)
        {
            Time.timeScale = Mathf.Clamp01(Time.timeScale - 0.02f);
            CameraCtrl.FullSens = Time.timeScale;
            yield return new WaitForSecondsRealtime(0.01f);
        }
        Sounds.GameOverSay();

        float size = 0;
        // 100 steps of 0.02 grow the picture from 0 to scale 2.
        while (size < 2)
        {
            size += 0.02f;
            LastPicture.localScale = Vector3.one * size;

            yield return new WaitForSecondsRealtime(0.01f);
        }

        yield return new WaitForSecondsRealtime(1);
        print("LOSE");
        SceneManager.LoadScene(0);
    }
    /// <summary>
    /// The same slow-down as the loss, followed only by the win voice line; no scene load follows.
    /// </summary>
    IEnumerator ToTheWin()
    {
        Sounds.BattleThemeEnd();
        while (Time.timeScale > 0)
        {
            Time.timeScale = Mathf.Clamp01(Time.timeScale - 0.02f);
            CameraCtrl.FullSens = Time.timeScale;
            yield return new WaitForSecondsRealtime(0.01f);
        }
        Sounds.WinSay();

    }
}
