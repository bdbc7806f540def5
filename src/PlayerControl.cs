/*
 * Drives a four-legged player body. Update reads input and sets crouch, box disguise, aim and
 * candy state, and FixedUpdate turns the resulting direction and speed into Rigidbody forces. The
 * body is held up by four downward raycasts from corner offsets, with lift scaled by UpForce,
 * which Sneak lowers toward 35 while crouched and raises toward 85 otherwise. YawSpeed doubles as
 * the pose flag: 2 means the crouched pose, with hoof goals shifted and knees locked, and 4 means
 * standing. Grabbing a sitting enemy starts an interrogation mode that Update, FixedUpdate and
 * InterrogationAsk share through the interrogation, asking and grabedEnemy fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.UI;

public class PlayerControl : MonoBehaviour
{
    [SerializeField] private Image BoxImg;

    [SerializeField] private GameObject Puff;

    [SerializeField] private GameObject Box;
    [SerializeField] private GameObject Hair;
    [SerializeField] private GameObject Tail;
    /// <summary>
    /// Seconds left before the box can be put on again. It is 0 when ready and set to 30 by
    /// BoxCoolDownTimer, which ends by writing exactly 0 so PutBox's equality test can pass.
    /// </summary>
    private float boxCooldown;
    public bool inBox;

    [SerializeField] private LayerMask mask;

    [SerializeField] private GameObject Candy;
    [SerializeField] private Camera XRayCamera;
    private SoundsCtrl Sounds;
    /// <summary>
    /// Radius of the MakeNoise overlap sphere. Update overwrites it every frame with 60 when
    /// galloping or 30 otherwise, so 10 only shows before the first Update.
    /// </summary>
    private float NoiseRange = 10;
    public Transform EnemySpoted;
    /// <summary>
    /// How many more times StartAim may swing the camera to EnemySpoted before it cancels pointing
    /// instead. EnemySpot, RapidActive and OnEnable reset it to 1.
    /// </summary>
    private int pointAtCount = 3;
    [SerializeField] private Animator[] CandyShooterAnims;
    [SerializeField] private Collider FistCollider;

    [SerializeField] private DampedTransform RumpDamp;
    private CustomInput CustomInput;

    [SerializeField] private Transform cam;
    private CameraPivotCtrl CameraCtrl;
    [SerializeField] private Transform ShootPoint;
    [SerializeField] private Rig HoovesRig;
    private Rigidbody rig;
    private Animator anim;
    private HoovesManager HoovesManager;
    /// <summary>
    /// True while a candy action is available. GiveCandy (when it grabs no one) and ShootCandy
    /// clear it, and an Invoke restores it after 0.8 s or 1 s.
    /// </summary>
    private bool CandyCoolDown = true;
    [SerializeField] private float RapdidTime = 6;
    [SerializeField] private float CandyShootForce = 100;
    private float TrotSpeed = 810;
    [SerializeField] private float GallopSpeed = 1050;
    /// <summary>
    /// Base lift per corner in Hover. Sneak moves it at 70 per second between 35 (crouched) and 85
    /// (standing).
    /// </summary>
    private float UpForce = 85;

    /// <summary>
    /// Besides scaling turn speed, it marks the pose: 2 crouched, 4 standing. Update, PutBox and
    /// Sneak test it to apply or undo the pose offsets exactly once.
    /// </summary>
    private float YawSpeed = 4;

    [SerializeField] private float Height = 2.45f;

    /// <summary>
    /// Hover sample points in body space: indices 0–3 pair BackRight, BackLeft, FrontLeft,
    /// FrontRight with Hooves[0..3]. The crouched pose lowers both back points by 0.25.
    /// </summary>
    private Vector3 BackRightOffset = new Vector3(0.47f, 0, -0.6f);

    private Vector3 BackLeftOffset = new Vector3(-0.47f, 0, -0.6f);

    private Vector3 FrontLeftOffset = new Vector3(-0.47f, 0, 0.6f);

    private Vector3 FrontRightOffset = new Vector3(0.47f, 0, 0.6f);

    [SerializeField] private Material CandyMat;
    private bool indoor;

    private GameManager GameManager;

    private float CurrentSpeed;
    private Vector3 direction;
    private bool isAim = false;
    private bool IsRapid = false;
    public bool isCrouch = false;
    private bool hoofOffGround = false;
    private bool interrogation = false;
    private bool asking = false;
    private Transform grabedEnemy = null;
    /// <summary>
    /// Seconds until the next crouch or leap toggle is accepted. Update counts it down, and each
    /// toggle sets it to 1.
    /// </summary>
    [SerializeField] private float crouchCoolDown;
    

    // Start is called before the first frame update
    void Start()
    {
        // The found components are cached so that per-frame code never has to search the scene.
        Sounds = FindAnyObjectByType<SoundsCtrl>();
        rig = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
        CustomInput = FindAnyObjectByType<CustomInput>();
        HoovesManager = GetComponent<HoovesManager>();
        CameraCtrl = FindAnyObjectByType<CameraPivotCtrl>();
        CurrentSpeed = TrotSpeed;
        GameManager = FindAnyObjectByType<GameManager>();
    }

    /// <summary>
    /// Toggles the box disguise. Removing it is always allowed, but putting it on needs boxCooldown
    /// at exactly 0 and also forces the crouched pose if the player is standing.
    /// </summary>
    private void PutBox()
    {
        if (Box.activeSelf)
        {
            inBox = false;
            Box.SetActive(false);
            Hair.SetActive(true);
            Tail.SetActive(true);
        }
        else
        {
            if(boxCooldown == 0)
            {
                inBox = true;
                Box.SetActive(true);
                Hair.SetActive(false);
                Tail.SetActive(false);
                if (!isCrouch)
                {
                    isCrouch = !isCrouch;
                    crouchCoolDown = 1;
                    // The YawSpeed check keeps the offsets from being added twice. Sneak subtracts
                    // these same vectors when standing, so the two sets must match or the goal
                    // points drift on every crouch cycle.
                    if (YawSpeed != 2)
                    {
                        foreach (HoofControl hoof in HoovesManager.Hooves)
                        {
                            hoof.StartStepping();
                        }
                        YawSpeed = 2;
                        HoovesManager.Hooves[0].GoalPoint.parent.localPosition += Vector3.right * 0.5f + Vector3.forward * 0.5f;
                        HoovesManager.Hooves[3].GoalPoint.parent.localPosition += Vector3.right * 0.3f + Vector3.forward * 1.2f;

                        HoovesManager.Hooves[1].GoalPoint.parent.localPosition += Vector3.left * 0.5f + Vector3.forward * 0.5f;
                        HoovesManager.Hooves[2].GoalPoint.parent.localPosition += Vector3.left * 0.3f + Vector3.forward * 1.2f;
                        foreach (KneeBendControl knee in FindObjectsByType<KneeBendControl>(FindObjectsSortMode.None))
                        {
                            knee.lock01 = true;
                        }
                        BackRightOffset -= Vector3.up * 0.25f;
                        BackLeftOffset -= Vector3.up * 0.25f;
                    }
                }   
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (Input.GetButtonDown("Box"))
        {
            PutBox();
        }
        // The X-ray camera renders only while the button is held.
        if (Input.GetButton("XRay"))
        {
            XRayCamera.enabled = true;
        }
        else
        {
            XRayCamera.enabled = false;
        }
        if (crouchCoolDown > 0)
        {
            crouchCoolDown -= Time.deltaTime;
        }
        CheckGround();
        DirectionSet();
        // Halving caps a full input of magnitude 1 at 0.5. That is not above the 0.5 threshold, so
        // slow or crouched movement stops the clop sound and makes no noise in MakeNoise.
        if (Input.GetKey(KeyCode.LeftControl) || YawSpeed == 2)
        {
            direction /= 2;
        }
        RotateYawAxis();

        // Leap only flips isCrouch. Sneak(true) then finds YawSpeed still at 4 and performs the
        // actual leap and pose change.
        if (crouchCoolDown <= 0 && Input.GetButtonDown("Leap"))
        {
            isCrouch = !isCrouch;
            crouchCoolDown = 1;
        }

        // Crouch, unlike Leap, applies the pose and sets YawSpeed to 2 here, so Sneak skips its
        // leap branch and the player crouches without leaping.
        if (crouchCoolDown <= 0 && Input.GetButtonDown("Crouch"))
        {
            isCrouch = !isCrouch;
            crouchCoolDown = 1;
            if (YawSpeed != 2)
            {
                foreach (HoofControl hoof in HoovesManager.Hooves)
                {
                    hoof.StartStepping();
                }
                YawSpeed = 2;
                HoovesManager.Hooves[0].GoalPoint.parent.localPosition += Vector3.right * 0.5f + Vector3.forward * 0.5f;
                HoovesManager.Hooves[3].GoalPoint.parent.localPosition += Vector3.right * 0.3f + Vector3.forward * 1.2f;

                HoovesManager.Hooves[1].GoalPoint.parent.localPosition += Vector3.left * 0.5f + Vector3.forward * 0.5f;
                HoovesManager.Hooves[2].GoalPoint.parent.localPosition += Vector3.left * 0.3f + Vector3.forward * 1.2f;
                foreach(KneeBendControl knee in FindObjectsByType<KneeBendControl>(FindObjectsSortMode.None))
                {
                    knee.lock01 = true;
                }
                BackRightOffset -= Vector3.up * 0.25f;
                BackLeftOffset -= Vector3.up * 0.25f;
            }
        }

        // Galloping is refused while crouched or boxed. The noise radius and clop sound follow the
        // chosen gait.
        if (!isCrouch && !inBox && Input.GetButton("Run"))
        {
            CurrentSpeed = GallopSpeed;
            NoiseRange = 60;
            Sounds.PlayerClopSound(1);
        }
        else
        {
            CurrentSpeed = TrotSpeed;
            NoiseRange = 30;
            Sounds.PlayerClopSound(0);
        }

        if(direction.magnitude <= 0.5f)
        {
            Sounds.PlayerClopSound(-1);
        }

        // grabedEnemy is non-null whenever interrogation is true, because each path that clears
        // the flag also nulls the field. Releasing Candy ends the grab and restores the enemy's
        // pacifier if a question was in progress.
        if (interrogation)
        {





            if (CustomInput.GetButton("Candy"))
            {
                InterrogationGrab();
                if (!asking && Input.GetButtonDown("Ask"))
                {
                    StartCoroutine(InterrogationAsk());
                }
            }
            else
            {
                if (asking)
                {
                    Sounds.EnemyPacifier(grabedEnemy.GetComponent<Enemy>().audioSource, true);
                }
                HoovesManager.Hooves[3].GoForImportantGoal(null, Vector3.zero);
                interrogation = false;
                GetComponentInChildren<GrabHint>().InterrogateHint.enabled = false;
                grabedEnemy.GetComponent<Enemy>().interrogated = false;
                grabedEnemy = null;
            }


        }



        // Without aiming, a press tries to grab a sitting enemy or opens the shooter. While
        // aiming, it fires.
        if (CustomInput.GetButtonDown("Candy"))
        {
            if (!isAim)
            {
                GiveCandy();
            }
            else
            {
                ShootCandy();
            }
            
        }

        // Aiming can only begin at trot speed, which means not while galloping.
        if(CurrentSpeed == TrotSpeed && CustomInput.GetButtonDown("Aim"))
        {
            StartAim();
        }
        if (isAim && CustomInput.GetButtonUp("Aim"))
        {
            StopAim();
        }

        // Sneak runs every frame, so UpForce ramps continuously and the pose follows isCrouch.
        Sneak(isCrouch);



        if (isAim)
        {
            HoovesManager.StartSteppingAnim(3);
        }


    }
    /// <summary>
    /// Runs three timed phases, and each one breaks early if interrogation ends: a 0.2 s lead-in,
    /// the TwiSaying duration plus 0.2 s, then the enemy's Interrogate duration plus 0.2 s.
    /// </summary>
    private IEnumerator InterrogationAsk()
    {
        asking = true;
        Sounds.EnemyPacifier(grabedEnemy.GetComponent<Enemy>().audioSource, false);
        Transform mouth = grabedEnemy.GetComponentInChildren<EnemyMouth>().transform;
        HoovesManager.Hooves[3].GoForImportantGoal(mouth, Vector3.back);
        // The mouth's first child moves onto hoof 3 for the question. Both ending branches parent
        // it back to the cached mouth and zero its pose, which still works after grabedEnemy has
        // been nulled.
        mouth.GetChild(0).parent = HoovesManager.Hooves[3].transform;
        float elapsedTime = 0.2f;
        print("Talk");
        while (elapsedTime > 0)
        {
            if (!interrogation)
            {
                break;
            }
            elapsedTime -= Time.deltaTime;
            yield return null;
        }

        if (interrogation)
        {
            elapsedTime = Sounds.TwiSaying() + 0.2f;
        }
        else
        {
            // On an aborted interrogation this 1.2 s is never waited out, since the next loop
            // breaks at once.
            elapsedTime = 1f + 0.2f;   
        }

        while (elapsedTime > 0)
        {
            if (!interrogation)
            {
                break;
            }
            elapsedTime -= Time.deltaTime;
            yield return null;
        }

        elapsedTime = 0.2f;
        if (interrogation)
        {
            // Interrogate is called only if the grab survived the first two phases.
            elapsedTime += grabedEnemy.GetComponent<Enemy>().Interrogate();   
        }
        while (elapsedTime > 0)
        {
            if (!interrogation)
            {
                break;
            }
            elapsedTime -= Time.deltaTime;
            yield return null;
        }
        if (!interrogation)
        {
            HoovesManager.Hooves[3].transform.GetChild(0).parent = mouth;
            mouth.GetChild(0).localPosition = Vector3.zero;
            mouth.GetChild(0).localRotation = Quaternion.Euler(Vector3.zero);
            HoovesManager.Hooves[3].GoForImportantGoal(null, Vector3.zero);
            asking = false;
        }
        else
        {print("Tnx");
            Sounds.EnemyPacifier(grabedEnemy.GetComponent<Enemy>().audioSource, true);
            HoovesManager.Hooves[3].transform.GetChild(0).parent = mouth;
            mouth.GetChild(0).localPosition = Vector3.zero;
            mouth.GetChild(0).localRotation = Quaternion.Euler(Vector3.zero);
            HoovesManager.Hooves[3].GoForImportantGoal(mouth, Vector3.zero);
            asking = false;
        }
        
    }

    /// <summary>
    /// Turns the body toward the held enemy. Atan2(x, z) gives the yaw with +z as 0°, and at 60 fps
    /// with YawSpeed 4 each frame closes about 6.7% of the remaining turn.
    /// </summary>
    private void InterrogationGrab()
    {
        Sounds.PlayerClopSound(-1);
        Vector3 grabedVec = grabedEnemy.transform.position - transform.position;
        grabedVec.Normalize();
        float TargetAngle = Mathf.Atan2(grabedVec.x, grabedVec.z) * Mathf.Rad2Deg;
        Vector3 rotation = transform.rotation.eulerAngles;
        rotation.y = TargetAngle;
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(rotation), Time.deltaTime * YawSpeed);
    }


    /// <summary>
    /// OnEnable runs before Start on the first enable. At that point isAim and interrogation are
    /// false, so the references Start has not yet set are not touched.
    /// </summary>
    private void OnEnable()
    {
        if (isAim)
        {
            StopAim();
        }
        if (interrogation)
        {
            HoovesManager.Hooves[3].GoForImportantGoal(null, Vector3.zero);
            interrogation = false;
            grabedEnemy.GetComponent<Enemy>().interrogated = false;
            grabedEnemy = null;
        }
        EnemySpoted = null;
        pointAtCount = 1;
    }

    /// <summary>
    /// Ramps UpForce toward f at 70 per second and then snaps to f. For example, 35 to 85 takes
    /// about 0.71 s.
    /// </summary>
    private IEnumerator Up(float f)
    {
        while (UpForce < f)
        {
            UpForce += Time.deltaTime * 70;
            yield return null;
        }
        UpForce = f;
    }
    private IEnumerator Down(float f)
    {
        while (UpForce > f)
        {
            UpForce -= Time.deltaTime * 70;
            yield return null;
        }
        UpForce = f;
    }

    /// <summary>
    /// Invoked 0.7 s after a leap starts. It ends the leap animation, fades the leg rig back in and
    /// disables the fist hitbox.
    /// </summary>
    private void DisableLeap()
    {
        anim.SetBool("Leap", false);
        StartCoroutine(RigEnable(true));
        FistCollider.enabled = false;
        HoovesManager.AllStopSteppingAnim();
    }
    /// <summary>
    /// Fades the rig weight by 10 per second, so a full fade takes about 0.1 s. This finishes well
    /// before DisableLeap starts the opposite fade.
    /// </summary>
    private IEnumerator RigEnable(bool enable)
    {

        if (enable)
        {
            while (HoovesRig.weight < 1)
            {
                HoovesRig.weight += Time.deltaTime * 10;
                yield return null;
            }

        }
        else
        {

            while (HoovesRig.weight > 0)
            {
                HoovesRig.weight -= Time.deltaTime * 10;
                yield return null;
            }

        }
    }

    /// <summary>
    /// Called every frame with isCrouch. Each call nudges UpForce by one frame's step, so it can
    /// overshoot slightly. For example, 35.5 drops to about 34.33 at 60 fps.
    /// </summary>
    private void Sneak(bool can)
    {
        if (can)
        {
            Sounds.PlayerClopSound(-1);
            if (UpForce > 35)
            {
                UpForce -= Time.deltaTime * 70;

            }
            foreach(HoofControl hoof in HoovesManager.Hooves)
            {
                hoof.goalMaxDistance = 0;
                hoof.speed = 2;
                hoof.slowdown = 0.1f;
                hoof.sneak = true;
            }
            // Reached only when crouch began through Leap: the body launches forward with a 35
            // velocity change and 3.5 upward, then takes the crouched pose.
            if (YawSpeed != 2)
            {
                foreach (HoofControl hoof in HoovesManager.Hooves)
                {
                    hoof.StartStepping();
                }
                anim.SetBool("Leap", true);
                FistCollider.enabled = true;
                StartCoroutine(RigEnable(false));
                Invoke("DisableLeap", 0.7f);
                rig.AddRelativeForce((Vector3.forward + Vector3.up * 0.1f) * 35, ForceMode.VelocityChange);
                YawSpeed = 2;
                HoovesManager.Hooves[0].GoalPoint.parent.localPosition += Vector3.right * 0.5f + Vector3.forward * 0.5f;
                HoovesManager.Hooves[3].GoalPoint.parent.localPosition += Vector3.right * 0.3f + Vector3.forward * 1.2f;

                HoovesManager.Hooves[1].GoalPoint.parent.localPosition += Vector3.left * 0.5f + Vector3.forward * 0.5f;
                HoovesManager.Hooves[2].GoalPoint.parent.localPosition += Vector3.left * 0.3f + Vector3.forward * 1.2f;
                foreach (KneeBendControl knee in FindObjectsByType<KneeBendControl>(FindObjectsSortMode.None))
                {
                    knee.lock01 = true;
                }
                BackRightOffset -= Vector3.up * 0.25f;
                BackLeftOffset -= Vector3.up * 0.25f;
            }
        }
        else
        {
            if (UpForce < 85)
            {
                UpForce += Time.deltaTime * 70;
            }

            // YawSpeed is only ever 2 or 4, so this undoes the crouched pose exactly once when the
            // player stands.
            if (YawSpeed != 4)
            {
                YawSpeed = 4;
                HoovesManager.Hooves[0].GoalPoint.parent.localPosition -= Vector3.right * 0.5f + Vector3.forward * 0.5f;
                HoovesManager.Hooves[3].GoalPoint.parent.localPosition -= Vector3.right * 0.3f + Vector3.forward * 1.2f;

                HoovesManager.Hooves[1].GoalPoint.parent.localPosition -= Vector3.left * 0.5f + Vector3.forward * 0.5f;
                HoovesManager.Hooves[2].GoalPoint.parent.localPosition -= Vector3.left * 0.3f + Vector3.forward * 1.2f;
                foreach (KneeBendControl knee in FindObjectsByType<KneeBendControl>(FindObjectsSortMode.None))
                {
                    knee.lock01 = false;
                }
                BackRightOffset += Vector3.up * 0.25f;
                BackLeftOffset += Vector3.up * 0.25f;
            }
        }
    }

    /// <summary>
    /// Time.deltaTime here returns the fixed step. With 0.02 s and full input, trot pushes 16.2 per
    /// step and gallop 21.
    /// </summary>
    private void FixedUpdate()
    {
        if (!isAim)
        {
            if (!interrogation)
            {
                // Pushing along local forward is enough, because RotateYawAxis has already turned
                // the body toward the input.
                rig.AddRelativeForce(Vector3.forward * direction.magnitude * Time.deltaTime * CurrentSpeed);  
            }
            else
            {
                if (!asking)
                {
                    rig.AddForce(cam.TransformDirection(direction) * Time.deltaTime * TrotSpeed/3);
                }
                

                // Moving more than 6 units from the held enemy breaks the grab, just as releasing
                // the button does.
                if (Vector3.Distance(grabedEnemy.position, transform.position) > 6)
                {
                    
                    if (asking)
                    {
                        Sounds.EnemyPacifier(grabedEnemy.GetComponent<Enemy>().audioSource, true);
                    }
                    HoovesManager.Hooves[3].GoForImportantGoal(null, Vector3.zero);
                    interrogation = false;
                    GetComponentInChildren<GrabHint>().InterrogateHint.enabled = false;
                    grabedEnemy.GetComponent<Enemy>().interrogated = false;
                    grabedEnemy = null;
                    
                }
            }
        }
        else
        {
            
            // While aiming, the body faces the camera and strafes in body space. The input
            // magnitude is applied twice, so half input gives a quarter of the force.
            rig.AddForce(transform.TransformDirection(direction) * direction.magnitude * Time.deltaTime * CurrentSpeed);
        }
        MakeNoise();
        Hover(0, BackRightOffset);
        Hover(1, BackLeftOffset);
        Hover(2, FrontLeftOffset);
        Hover(3, FrontRightOffset);
    }
    
    /// <summary>
    /// Alerts enemies only when moving above half input in the standing pose. The call is made once
    /// per Enemy-tagged collider inside NoiseRange.
    /// </summary>
    private void MakeNoise()
    {
        if(direction.magnitude > 0.5f && YawSpeed == 4)
        {
            foreach (Collider coll in Physics.OverlapSphere(transform.position, NoiseRange))
            {
                if (coll.tag == "Enemy")
                {
                    coll.GetComponent<Enemy>().HearSomething(transform.position, true, false, indoor);
                }
            }
        }
    }

    private void RotateYawAxis()
    {
        if (!isAim)
        {
            // Target yaw is the input angle plus the camera yaw. For example, input (1,0,0) gives
            // 90°, and with the camera at 30° the target is 120°. Turning happens only on the
            // ground.
            if (direction.magnitude > 0.1f && CheckGround())
            {
                float TargetAngle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
                Vector3 rotation = transform.rotation.eulerAngles;
                if (cam != null)
                {
                    Vector3 camForward = cam.TransformDirection(Vector3.forward);
                    float TargetCam = Mathf.Atan2(camForward.x, camForward.z) * Mathf.Rad2Deg;
                    TargetAngle += TargetCam;
                }


                rotation.y = TargetAngle;
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(rotation), Time.deltaTime * YawSpeed);
            }
        }
        else
        {
            Vector3 rotation = transform.rotation.eulerAngles;
            float TargetAngle = 0;
            if (cam != null)
            {
                Vector3 camForward = cam.TransformDirection(Vector3.forward);
                float TargetCam = Mathf.Atan2(camForward.x, camForward.z) * Mathf.Rad2Deg;
                TargetAngle += TargetCam;
            }
            rotation.y = TargetAngle;
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(rotation), Time.deltaTime * YawSpeed);
        }

        // The rump damping weight is 1 - |dot| of the two up axes: 0 when they are aligned, 1 when
        // they are perpendicular.
        Vector3 up = RumpDamp.data.sourceObject.up;
        Vector3 up2 = RumpDamp.data.constrainedObject.up;
        float dot = Mathf.Abs(Vector3.Dot(up, up2));
        
        RumpDamp.weight = (1 - dot) / 1;

    }
    
    private void DirectionSet()
    {
        direction = new Vector3(Input.GetAxis("Horizontal"), 0.0f, Input.GetAxis("Vertical"));

        // Clamps diagonal input to length 1. For example, (1,0,1) with magnitude 1.414 becomes
        // (0.707,0,0.707). Smaller inputs keep their length for analogue speed.
        if (direction.magnitude >= 1)
        {
            direction.Normalize();
        }
        

    }

    /// <summary>
    /// Applies lift inversely to the ray distance below a corner. At 0.5 m the factor is 2, and at
    /// 2 m it is 0.5. A corner whose hoof cannot reach the ground gets half, and a ray that hits
    /// nothing adds no force.
    /// </summary>
    private void Hover(int id, Vector3 vec)
    {
        Vector3 point = transform.TransformPoint(vec);
        if (Physics.Raycast(point, Vector3.down, out RaycastHit hit, Mathf.Infinity, mask))
        {
            float proportionalHeight = Mathf.Abs((1 / Vector3.Distance(hit.point, point)));
            if (HoovesManager.Hooves[id].CanReachGround)
            {
                rig.AddForceAtPosition(Vector3.up * UpForce * proportionalHeight, point);
                    hoofOffGround = false;
            }
            else
            {
                if(hoofOffGround == false)
                {
                    hoofOffGround = true;
                }
                rig.AddForceAtPosition(Vector3.up * UpForce * proportionalHeight * 0.5f, point);
            }
            
        }
    }

    /// <summary>
    /// The body counts as grounded when a masked ray from its pivot hits within Height. The red or
    /// green debug line shows the result in the editor.
    /// </summary>
    private bool CheckGround()
    {
        Vector3 point = transform.position;
        if (Physics.Raycast(point, Vector3.down, out RaycastHit hit, Height, mask))
        {
            Debug.DrawLine(point, hit.point, Color.red);
            return true;
        }
        Debug.DrawLine(point, point + Vector3.down * Height, Color.green);
        return false;

    }

    /// <summary>
    /// The default target is 1000 ahead of the camera. A screen-centre hit within 100 replaces it
    /// only if the hit lies in front of the muzzle, so the candy never flies backward. The
    /// normalized impulse makes launch speed independent of target distance.
    /// </summary>
    private void ShootCandy()
    {
        if (CandyCoolDown)
        {
            CandyCoolDown = false;
            Invoke("ResetCoolDownForShoot", 1f);
            anim.SetTrigger("Shoot");
            Sounds.ShooterShoot();
            CandyShooterAnims[3].SetTrigger("shoot");
            GameObject candy = Instantiate(Candy, ShootPoint.position, ShootPoint.rotation);
            Vector3 hitVec = cam.TransformPoint(Vector3.forward * 1000);
            if (Physics.Raycast(cam.GetComponent<Camera>().ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0)), out RaycastHit hit, 100))
            {
                if(Vector3.Dot(hit.point - ShootPoint.position, ShootPoint.forward) > 0)
                {
                    hitVec = hit.point;
                }
            }
            Vector3 aim = hitVec - ShootPoint.position;
            aim.Normalize();
            candy.GetComponent<Rigidbody>().AddForce(aim * CandyShootForce, ForceMode.Impulse);
        }

    }


    /// <summary>
    /// Searches a 1.8 radius sphere centred 1.5 ahead and grabs the first sitting enemy found. A
    /// grab pulls the player toward it without using the cooldown, and only a miss opens the
    /// shooter and starts the 0.8 s cooldown.
    /// </summary>
    private void GiveCandy()
    {
        if (CandyCoolDown)
        {
            bool heIsSitting = false;
            foreach (Collider coll in Physics.OverlapSphere(transform.TransformPoint(Vector3.forward * 1.5f), 1.8f))
            {
                if (coll.tag == "Enemy" && coll.GetComponent<Enemy>().isSitting)
                {
                    heIsSitting = true;
                    grabedEnemy = coll.transform;
                    Vector3 vec = coll.transform.root.position - transform.position;
                    vec.Normalize();
                    rig.AddForce(vec * 10, ForceMode.Impulse);
                    HoovesManager.Hooves[3].GoForImportantGoal(coll.GetComponentInChildren<EnemyMouth>().transform, Vector3.zero);
                    interrogation = true;
                    coll.GetComponent<Enemy>().interrogated = true;
                    GetComponentInChildren<GrabHint>().InterrogateHint.enabled = true;
                    break;
                }
            }
            if (!heIsSitting)
            {
                CandyCoolDown = false;
                Sounds.ShooterClick(true);
                CandyShooterAnim("open", true);
                Invoke("ResetCoolDownForGive", 0.8f);
            }
        }
    }
    /// <summary>
    /// After 0.9 s the candy is destroyed if its collider is still enabled.
    /// </summary>
    private IEnumerator CandyCheck(GameObject candy)
    {
        yield return new WaitForSeconds(0.9f);
        if (candy.GetComponent<Collider>().enabled)
        {
            Destroy(candy);
        }
    }

    private void ResetCoolDownForGive()
    {
        CandyCoolDown = true;
        // While aiming the shooter must stay open, so it is closed only when not aiming.
        if (!isAim)
        {
            CandyShooterAnim("open", false);
            Sounds.ShooterClick(false);
        }
    }
    private void ResetCoolDownForShoot()
    {
        CandyCoolDown = true;
    }

    private void StartAim()
    {
        anim.SetBool("Aim", true);
        CandyShooterAnims[3].SetBool("open", true);
        Sounds.ShooterClick(true);
        CandyShooterAnims[3].SetBool("aim", true);
        isAim = true;
        HoovesManager.StartSteppingAnim(3);
        CameraCtrl.AimOffset(true);
        // With pointAtCount 1 after EnemySpot, the first aim swings the camera to the enemy, and
        // later aims cancel pointing until the count is reset.
        if (EnemySpoted != null)
        {
            if (pointAtCount > 0)
            {
                CameraCtrl.PointAt(EnemySpoted);
                pointAtCount--;
            }
            else
            {
                CameraCtrl.CancelPoint();
            }
        }
    }
    private void StopAim()
    {
        anim.SetBool("Aim", false);
        CandyShooterAnims[3].SetBool("open", false);
        CandyShooterAnims[3].SetBool("aim", false);
        Sounds.ShooterClick(false);
        isAim = false;
        HoovesManager.StopSteppingAnim(3);
        CameraCtrl.AimOffset(false);
    }


    public void EnemySpot(Transform enemy)
    {
        EnemySpoted = enemy;
        pointAtCount = 1;
    
    }

    public void StartRapid()
    {
        if (!IsRapid)
        {
            StartCoroutine(RapidActive());
        }
    }

    /// <summary>
    /// Uses real time, so Time.timeScale does not change its length. It clears EnemySpoted when it
    /// ends, and StartRapid ignores calls while it is active.
    /// </summary>
    private IEnumerator RapidActive()
    {
        pointAtCount = 1;
        IsRapid = true;
        CameraCtrl.RapidTime(true);
        yield return new WaitForSecondsRealtime(RapdidTime);
        IsRapid = false;
        CameraCtrl.RapidTime(false);
        EnemySpoted = null;
    }

    /// <summary>
    /// Sets the bool on every shooter animator, while StartAim and StopAim drive only the one at
    /// index 3.
    /// </summary>
    private void CandyShooterAnim(string name, bool enable)
    {
        foreach (Animator anim in CandyShooterAnims)
        {
            anim.SetBool(name, enable);
        }
    }

    /// <summary>
    /// Indoor tracks trigger volumes and is forwarded to enemies' hearing. Entering a Mango trigger
    /// wins the game.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Indoor")
        {
            indoor = true;
        }
        else if(other.tag == "Mango")
        {
            GameManager.WinTheGame();
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if(other.tag == "Indoor")
        {
            indoor = false;
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, NoiseRange);
    }

    /// <summary>
    /// An enemy bumping the boxed player knocks the box off, leaves a puff that is destroyed after
    /// 2 s, and starts the 30 s lockout. isCrouch is left as it was.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (inBox && collision.gameObject.tag == "Enemy")
        {
            StartCoroutine(BoxCoolDownTimer());
            Destroy(Instantiate(Puff, transform.position, Quaternion.identity), 2);
            inBox = false;
            Box.SetActive(false);
            Hair.SetActive(true);
            Tail.SetActive(true);
        }
    }

    /// <summary>
    /// Fills the box icon from 0 to 1 over 30 s, so 15 s remaining shows 0.5. The icon stays tinted
    /// until the timer ends.
    /// </summary>
    IEnumerator BoxCoolDownTimer()
    {
        BoxImg.fillAmount = 0;
        BoxImg.color = new Color(253f / 255, 181f / 255, 149f / 255);
        boxCooldown = 30;
        while (boxCooldown > 0)
        {
            boxCooldown -= Time.deltaTime;
            BoxImg.fillAmount = (30 - boxCooldown) / 30;
            yield return null;
        }
        boxCooldown = 0;
        BoxImg.fillAmount = 1;
        BoxImg.color = Color.white;
    }
}
