/*
 * Moves a camera pivot after a target, yaws and pitches it from the right-stick axes, and keeps
 * its child camera along an offset, pulled in when geometry blocks the line from pivot to camera
 * spot. Public calls swap that offset for aim or gallop, ramp Time.timeScale down or up, fly to a
 * cinematic target, turn toward a goal, and start a shake with optional rumble and a short time
 * freeze. Several coroutines write Time.timeScale, and most of them skip restoring it once
 * GameManager reports the end. Start caches GameManager, Sounds and the base offset that Update
 * relies on.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class CameraPivotCtrl : MonoBehaviour {
    GameManager GameManager;
    private float Sensetivity = 2f;
    private float PlayerSensitivity = 1f;
    float Smoothness = 10f;
    /// <summary>
    /// Multiplies stick rotation, and AimOffset and GallopOffset only change the offset while it is
    /// exactly 1.
    /// </summary>
    public float FullSens = 1f;
    [SerializeField] private float FreezingTime = 0.2f;
    [SerializeField] private float ShakingTime = 1f;
    float CamSmoothness = 10f;
    [SerializeField] GameObject Settings;
    [SerializeField, Range(0, 1)] float left, right;
    [SerializeField] bool rumble;
    /// <summary>
    /// Handle of the running RapidTimeDelay, so a new RapidTime call can stop the previous ramp
    /// before starting its own.
    /// </summary>
    Coroutine RapidBuffer;
    /// <summary>
    /// While TimeControl is ticked and the game has not ended, Update writes this to Time.timeScale
    /// every frame.
    /// </summary>
    [SerializeField, Range(0, 1)] float realTime = 1f;
    /// <summary>
    /// Set it and the next Update clears it and starts one shake.
    /// </summary>
    [SerializeField] bool MakeShaking;
    [SerializeField] AnimationCurve curve;
    [SerializeField] bool TimeControl;

    [SerializeField] Transform Target, cam;

    SoundsCtrl Sounds;
    bool gamepadUsed;

    Transform CinematicTarget;
    [SerializeField] float CinematicTime = 2f;

    public void CinematicCam(Transform Target) {
        CinematicTarget = Target;
        StartCoroutine(CinamaticCamFly());
    }

    public void SettingSensitivity(float value) {
        PlayerSensitivity = value;
    }

    /// <summary>
    /// Saves offset and time scale, slows time to 0.3, eases the offset toward 2 units straight
    /// behind the pivot until within 0.1, holds CinematicTime real seconds, then restores both and
    /// drops the cinematic target so Update follows Target again. The lerp uses scaled deltaTime,
    /// so at 0.3 it closes in about three times slower.
    /// </summary>
    IEnumerator CinamaticCamFly() {
        Vector3 camOffsetOriginal = camOffset;
        float actualTimeScale = Time.timeScale;
        Time.timeScale = 0.3f;
        while (Vector3.Distance(camOffset, Vector3.back * 2f) > 0.1f) {
            camOffset = Vector3.Lerp(camOffset, Vector3.back * 2f, Time.deltaTime * 10);
            yield return null;
        }
        yield return new WaitForSecondsRealtime(CinematicTime);
        CinematicTarget = null;
        camOffset = camOffsetOriginal;
        Time.timeScale = actualTimeScale;
    }

    public void RapidTime(bool enable) {
        if (RapidBuffer != null) {
            StopCoroutine(RapidBuffer);
        }
        RapidBuffer = StartCoroutine(RapidTimeDelay(enable));
    }

    /// <summary>
    /// Steps time scale by 0.01 every 0.01 real seconds, so 1 down to 0.3 is about 70 steps,
    /// roughly 0.7 seconds. The final snap to exactly 0.3 or 1 clears drift from the float steps;
    /// leaving early because the game ended skips it, and on the way up also skips
    /// RapidAlarmMute(true).
    /// </summary>
    IEnumerator RapidTimeDelay(bool enable) {
        if (enable) {
            Sounds.RapidAlarmMute(false);
            while (Time.timeScale > 0.3f) {
                if (GameManager.isEnd) { break; }
                Time.timeScale -= 0.01f;
                yield return new WaitForSecondsRealtime(.01f);
            }
            if (!GameManager.isEnd) {
                Time.timeScale = 0.3f;
            }
        } else {
            while (Time.timeScale < 1) {
                if (GameManager.isEnd) { break; }
                Time.timeScale += 0.01f;
                yield return new WaitForSecondsRealtime(.01f);
            }
            if (!GameManager.isEnd) {
                Time.timeScale = 1;
                Sounds.RapidAlarmMute(true);
            }
        }
        RapidBuffer = null;
    }

    Coroutine PointBuff;
    /// <summary>
    /// Cancelling first keeps two pointing coroutines from fighting over the pivot rotation.
    /// </summary>
    public void PointAt(Transform goal) {
        CancelPoint();
        PointBuff = StartCoroutine(PointAtGoal(goal));
    }

    public void CancelPoint() {
        if (PointBuff != null) {
            StopCoroutine(PointBuff);
        }
        PointBuff = null;
    }

    /// <summary>
    /// For 1.5 scaled seconds, each frame turns the pivot halfway from its current rotation toward
    /// a point offset from the goal in camera space (1.7 left, 5 ahead), so it converges fast while
    /// Update still applies stick rotation.
    /// </summary>
    IEnumerator PointAtGoal(Transform goal) {
        float elapsedTime = 0;
        while (elapsedTime < 1.5f) {
            Quaternion start = transform.rotation;
            transform.LookAt(goal.position + cam.TransformDirection(new Vector3(-1.7f, 0, 5)));
            transform.rotation = Quaternion.Lerp(start, transform.rotation, 0.5f);
            yield return null;
            elapsedTime += Time.deltaTime;
        }
        PointBuff = null;
    }

    Vector3 MainCamOffset;
    /// <summary>
    /// Offsets are in pivot space; Update uses only their direction, and their -z as the largest
    /// camera distance.
    /// </summary>
    [SerializeField] Vector3 AimCamOffset = new Vector3(1.5f, 0, 5), GallopCamOffset = new Vector3(0.5f, 0.5f, 3);
    Vector3 camOffset;
    /// <summary>
    /// Current camera distance along the offset, shortened when something blocks the line to the
    /// desired spot.
    /// </summary>
    float distance;

    public void AimOffset(bool enable) {
        if (FullSens == 1) {
            if (enable) {
                camOffset = AimCamOffset;
            } else {
                camOffset = MainCamOffset;
            }
        }
    }

    public void GallopOffset(bool enable) {
        if (FullSens == 1) {
            if (enable) {
                camOffset = GallopCamOffset;
            } else {
                camOffset = MainCamOffset;
            }
        }
    }

    private void Start() {
        GameManager = FindAnyObjectByType<GameManager>();
        // The camera's placement in the scene becomes the main offset; distance is its -z, so the
        // camera is expected at negative local z or distance comes out negative.
        MainCamOffset = camOffset = cam.localPosition;
        distance = -camOffset.z;
        Cursor.lockState = CursorLockMode.Locked;
        Sounds = FindAnyObjectByType<SoundsCtrl>();
    }

    void OnApplicationQuit() {
        if (Gamepad.current != null) {
            Gamepad.current.SetMotorSpeeds(0, 0);
        }
    }

    void Update() {
        if (!GameManager.isEnd) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                Settings.SetActive(!Settings.activeSelf);
            }
            // Last input wins: the Leap button marks gamepad use and holding Space marks keyboard;
            // only gamepad use lets Rumble drive the motors.
            if (Input.GetButtonDown("Leap")) {
                gamepadUsed = true;
            }
            if (Input.GetKey(KeyCode.Space)) {
                gamepadUsed = false;
            }
            // While rumble is ticked, the left and right values are sent to the motors every
            // frame.
            if (rumble && Gamepad.current != null) {
                Gamepad.current.SetMotorSpeeds(left, right);
            }
            if (MakeShaking) {
                MakeShaking = false;
                StartCoroutine(Shaking());
            }
            if (TimeControl) {
                Time.timeScale = realTime;
            }
        }
        int layerMask = LayerMask.GetMask("Default", "TransparentFX", "Water", "UI");
        Vector3 target = transform.position;
        Vector3 desiredPosition = transform.TransformPoint(camOffset);

        // Example: offset z -5 and a wall hit 3 units away gives 2.7; hits nearer than about 1.1
        // still clamp to 1.
        if (Physics.Linecast(target, desiredPosition, out RaycastHit hit, layerMask)) {
            Debug.DrawLine(target, hit.point, Color.red);
            distance = Mathf.Clamp(hit.distance * .9f, 1, -camOffset.z);
        } else {
            Debug.DrawLine(target, desiredPosition, Color.yellow);
            distance = -camOffset.z;
        }

        transform.Rotate(Vector3.up * Input.GetAxis("RHorizontal") * Sensetivity * FullSens * PlayerSensitivity, Space.World);

        // Saved so pitch can be undone if it brings the camera within about 26 degrees of straight
        // up or down, where |forward.y| reaches 0.9.
        Quaternion beforePitch = transform.rotation;

        transform.Rotate(Vector3.left * Input.GetAxis("RVertical") * Sensetivity * FullSens * PlayerSensitivity, Space.Self);

        if (Mathf.Abs(cam.forward.y) >= 0.9f) {
            transform.rotation = beforePitch;
        }

        // Follows at a fixed 10% or 50% of the gap per frame, not scaled by deltaTime, so the
        // cinematic follow is slower.
        if (CinematicTarget != null) {
            transform.position = Vector3.Lerp(transform.position, CinematicTarget.position, 0.1f);
        } else {
            transform.position = Vector3.Lerp(transform.position, Target.position, 0.5f);
        }
        // With the wall example the camera eases toward 2.6 units along the offset direction, the
        // 0.1 trim keeping it just short of the hit.
        cam.localPosition = Vector3.Lerp(cam.localPosition, camOffset.normalized * (distance - 0.1f), 0.5f);
    }

    private void FixedUpdate() {

    }

    public void StartShaking(bool freeze = false) {
        StartCoroutine(Shaking());
        if (freeze) {
            StartCoroutine(Freezing());
        }
    }

    /// <summary>
    /// Stops time for FreezingTime real seconds, then restores the saved scale only if it is still
    /// zero and the game has not ended, so a scale set by another writer meanwhile is kept.
    /// </summary>
    IEnumerator Freezing() {
        float actualTimeScale = Time.timeScale;
        Time.timeScale = 0;
        yield return new WaitForSecondsRealtime(FreezingTime);
        if (Time.timeScale == 0 && !GameManager.isEnd) {
            Time.timeScale = actualTimeScale;
        }
    }

    /// <summary>
    /// Jitters the first child inside a sphere whose radius follows curve over normalized time 0 to
    /// 1, then puts it back at its starting local position.
    /// </summary>
    IEnumerator Shaking() {
        Transform cam = transform.GetChild(0);
        Vector3 StartPos = cam.localPosition;
        float elapsedTime = 0f;
        StartCoroutine(Rumble());
        while (elapsedTime < ShakingTime) {
            float strength = curve.Evaluate(elapsedTime / ShakingTime);
            cam.localPosition = StartPos + (Random.insideUnitSphere * strength);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        cam.localPosition = StartPos;
    }

    /// <summary>
    /// A weak 0.295 real-second pulse, only when gamepad input was seen last.
    /// </summary>
    IEnumerator Rumble() {
        if (gamepadUsed && Gamepad.current != null) {
            Gamepad.current.SetMotorSpeeds(0.01f, 0);
            yield return new WaitForSecondsRealtime(.295f);
            Gamepad.current.SetMotorSpeeds(0, 0);
        }
    }
}
