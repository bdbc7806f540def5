/*
 * Places one hoof each frame in one of three modes: following AnimPoint while an animation mode is
 * on, easing toward an ImportantGoal, or procedural stepping. In stepping mode the hoof rests on
 * ground below StandingPosition. Once the distance to a shoulder point 2.1 units above its start
 * reaches 2.2, and ground lies within 2 units below that shoulder, a step arcs it from OldPosition
 * to GoalPoint. Start builds GoalPivot and GoalPoint under the root; for the player GoalPoint
 * comes from camera-relative input, and otherwise nothing here moves it.
 */
using UnityEngine;

public class HoofControl : MonoBehaviour
{
    [SerializeField]
    private Transform AnimPoint;
    public Transform GoalPoint;
    [SerializeField]
    private bool Player;

    private Transform ImportantGoal;
    private Vector3 ImportantOffset;

    /// <summary>
    /// Lerp is step progress from 0 to 1, with 1 meaning at rest. Speed is progress per second,
    /// Height the arc peak, Slowdown the share of progress undone inside the slow bands, and
    /// BendAngle the peak pitch mid-step.
    /// </summary>
    private float Lerp = 1, Speed = 3, Height = 0.375f, Slowdown = 0.5f, BendAngle = -30, GoalMaxDistance = 0.5f;

    private float DefaultSpeed = 3, DefaultHeight = 0.375f, DefaultGoalMaxDistance = 0.5f;
    /// <summary>
    /// HoofHeightPosition is the hoof's height above a ground hit when it is placed;
    /// HoofHeightAboveGround is the length of the CheckGround ray.
    /// </summary>
    private float HoofHeightPosition = 0.17f, HoofHeightAboveGround = 0.175f;

    private float FollowAnimPointSpeed = 20;

    /// <summary>
    /// OldPosition is where the current step started; StandingPosition is the point the grounding
    /// rays are cast down from.
    /// </summary>
    Vector3 OldPosition, StandingPosition;
    public bool isFollowingAnimPoint;
    public bool CanReachGround = true;

    bool isSitting;
    bool isGalloping;

    bool Sneak;

    public float lerp => Lerp;

    public float goalDistance
    {
        get
        {
            return Vector3.Distance(transform.position, GoalPoint.position);
        }
    }
    /// <summary>
    /// Stored relative to the root and converted on each use, so it moves with the body.
    /// </summary>
    Vector3 ShoulderPoint;

    public float LegMaxLength
    {
        get
        {
            // With the shoulder 2.1 units above a level hoof, 2.2 is reached after about 0.66
            // units of horizontal drift, since sqrt(2.2² − 2.1²) ≈ 0.66.
            return Vector3.Distance(transform.position, transform.root.TransformPoint(ShoulderPoint));
        }
    }
    #region 프로퍼티
    public float speed
    {
        set
        {
            Speed = value;
        }
    }
    public float slowdown
    {
        set
        {
            // Clamped below 1 so the slow bands still advance and a step always finishes.
            Slowdown = Mathf.Clamp(value, 0.01f, 0.99f);
        }
    }
    public float height
    {
        set
        {
            Height = value;
        }
    }

    public float goalMaxDistance
    {
        set
        {
            GoalMaxDistance = value;
        }
    }
    public bool sneak
    {
        set
        {
            Sneak = value;
        }
    }
    #endregion

    void Start()
    {
        // The pivot starts at the hoof and hangs off the root, so GoalPoint offsets move with the
        // body.
        GameObject GoalPivot = new GameObject("GoalPivot (" + name + ")");
        GoalPivot.transform.position = transform.position;
        GoalPivot.transform.parent = transform.root;
        GoalPoint = new GameObject("GoalPoint (" + name + ")").transform;
        GoalPoint.transform.parent = GoalPivot.transform;
        GoalPoint.transform.localPosition = Vector3.zero;

        ShoulderPoint = transform.localPosition + Vector3.up * 2.1f;

        StandingPosition = transform.position;
    }

    void Update()
    {
        CheckGround();

        // Only the player derives GoalPoint from input each frame.
        if (Player) MakeGoalDirection();
        if (AnimPoint != null && isFollowingAnimPoint)
        {

            // When sitting, the hoof is placed on ground below AnimPoint, found by a ray from 2
            // units above, and its tilt eases toward the surface normal.
            if (isSitting)
            {
                int layerMask = LayerMask.GetMask("Default", "TransparentFX", "Water", "UI");
                if (Physics.Raycast(AnimPoint.position + Vector3.up * 2f, Vector3.down, out RaycastHit hit, Mathf.Infinity, layerMask))
                {
                    transform.position = hit.point + Vector3.up * HoofHeightPosition;
                    transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.FromToRotation(Vector3.up, hit.normal), Time.deltaTime * 5f);
                }
            }
            else
            {
                // Tracked so grounding resumes from here when the animation mode stops.
                StandingPosition = transform.position;
                // A factor of deltaTime·20 closes about a third of the gap per frame at 60 fps.
                Vector3 NewPosition = Vector3.Lerp(transform.position, AnimPoint.position, Time.deltaTime * FollowAnimPointSpeed);
                Quaternion NewRotation = Quaternion.Lerp(transform.rotation, AnimPoint.rotation, Time.deltaTime * FollowAnimPointSpeed);
                transform.position = NewPosition;
                transform.rotation = NewRotation;

                if (isGalloping)
                {
                    // While galloping, the height is snapped only when ground lies within
                    // HoofHeightPosition below.
                    SetOnGroundAnim();
                    CheckGround();
                }
            }

        }
        else if (ImportantGoal == null)
        {
            // Kept so that an over-stretched leg with no ground right below can be put back.
            Vector3 BeforePosition = transform.position;

            // Lerp is clamped to exactly 1 when a step finishes, so this equality marks rest.
            if (Lerp == 1)
                SetOnGround();
            else
                Stepping();

            // When over-stretched, the hoof is reseated on ground within HoofHeightPosition below
            // StandingPosition, or this frame's move is reverted. A step then starts if ground
            // lies within 2 units below the shoulder.
            if (LegMaxLength >= 2.2f)
            {
                int layerMask = LayerMask.GetMask("Default", "TransparentFX", "Water", "UI");
                if (Physics.Raycast(StandingPosition, Vector3.down, out RaycastHit hit, HoofHeightPosition, layerMask))
                {
                    transform.position = hit.point + Vector3.up * HoofHeightPosition;
                }
                else
                {
                    transform.position = BeforePosition;
                }

                AdditionalCheck();
                CanReachGround = false;
            }
            else
            {
                // Leg within reach: report reachable ground unless an animation mode is on, and
                // stop here.
                if (!isFollowingAnimPoint) CanReachGround = true;
                return;
            }
        }
        else
        {
            // Eases toward the goal's offset point at a rate of 10 per second, skipping grounding
            // and stepping.
            transform.position = Vector3.Lerp(transform.position, ImportantGoal.TransformPoint(ImportantOffset), Time.deltaTime * 10);
        }
    }

    /// <summary>
    /// Clears ImportantGoal, printing when one was set, so stepping resumes on the next frame.
    /// </summary>
    void ImportantGoalReset()
    {
        if (ImportantGoal != null)
        {
            print("Lost");
        }
        ImportantGoal = null;
    }

    void Stepping()
    {
        // Straight-line progress plus a sine arc: at Lerp 0.5 the hoof is Height (0.375) above the
        // midpoint.
        Vector3 NewPosition = Vector3.Lerp(OldPosition, GoalPoint.position, Lerp);

        NewPosition += Vector3.up * Mathf.Sin(Lerp * Mathf.PI) * Height;
        transform.position = NewPosition;

        Vector3 angle = transform.localRotation.eulerAngles;
        // angle.x = -sin·BendAngle, so with -30 the pitch peaks at +30 degrees mid-step and
        // returns to 0.
        angle.x = -Mathf.Sin(Lerp * Mathf.PI) * BendAngle;
        transform.localRotation = Quaternion.Euler(angle);

        Lerp = Mathf.Clamp01(Lerp + Time.deltaTime * Speed);

        // Inside these bands net progress is Speed·(1 − Slowdown). With 3 and 0.5 that is 1.5 per
        // second there and 3 elsewhere, so a step takes about 0.27 + 0.2 ≈ 0.47 s.
        if ((Lerp > 0.1f && Lerp < 0.3f) || (Lerp > 0.7f && Lerp < 0.9f))
        {
            Lerp = Mathf.Clamp01(Lerp - Time.deltaTime * Speed * Slowdown);
        }

        // Updated on every step frame, so SetOnGround casts from the landing spot once Lerp
        // reaches 1.
        StandingPosition = transform.position;
    }

    void MakeGoalDirection()
    {
        var input = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
        input = Camera.main.transform.TransformDirection(input);
        input.y = 0;

        // Only magnitudes of 1 or more are normalized, so a diagonal of 1.41 becomes 1 while
        // partial input keeps its length.
        if (input.magnitude >= 1)
        {
            input.Normalize();
        }

        // The goal sits up to GoalMaxDistance (0.5 by default) from the pivot, then drops onto
        // ground found by a ray from 2 units above.
        GoalPoint.localPosition = GoalPoint.InverseTransformDirection(input * GoalMaxDistance);

        int layerMask = LayerMask.GetMask("Default", "TransparentFX", "Water", "UI");
        if (Physics.Raycast(GoalPoint.position + Vector3.up * 2f, Vector3.down, out RaycastHit hit, Mathf.Infinity, layerMask))
        {
            GoalPoint.position = hit.point + Vector3.up * HoofHeightPosition;
        }
    }

    void SetOnGround()
    {
        int layerMask = LayerMask.GetMask("Default", "TransparentFX", "Water", "UI");
        // An unlimited-length ray; the hoof takes the full surface-normal tilt at once, and stays
        // put if nothing is below.
        if (Physics.Raycast(StandingPosition, Vector3.down, out RaycastHit hit, Mathf.Infinity, layerMask))
        {
            transform.position = hit.point + Vector3.up * HoofHeightPosition;
            transform.localRotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
        }
    }
    void SetOnGroundAnim()
    {
        int layerMask = LayerMask.GetMask("Default", "TransparentFX", "Water", "UI");
        // Only y changes, and only when ground lies within HoofHeightPosition below
        // StandingPosition.
        if (Physics.Raycast(StandingPosition, Vector3.down, out RaycastHit hit, HoofHeightPosition, layerMask))
        {
            Vector3 groundedPos = transform.position;
            groundedPos.y = (hit.point + Vector3.up * HoofHeightPosition).y;
            transform.position = groundedPos;
            transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.FromToRotation(Vector3.up, hit.normal), Time.deltaTime * 5f);
        }
    }

    bool CheckGround()
    {
        int layerMask = LayerMask.GetMask("Default", "TransparentFX", "Water", "UI");

        Vector3 startingPoint = transform.position;
        if (Physics.Raycast(startingPoint, Vector3.down, out RaycastHit hit, HoofHeightAboveGround, layerMask))
        {
            Debug.DrawLine(startingPoint, hit.point, Color.red);
            return true;
        }
        else
        {
            Debug.DrawLine(startingPoint, startingPoint + Vector3.down * HoofHeightAboveGround, Color.green);
            return false;
        }
    }

    void AdditionalCheck()
    {
        int layerMask = LayerMask.GetMask("Default", "TransparentFX", "Water", "UI");
        // A shoulder ray that reaches ground within 2 units means a step can land.
        if (Physics.Raycast(transform.root.TransformPoint(ShoulderPoint), Vector3.down, out RaycastHit hit, 2f, layerMask))
        {
            StartStepping();
        }
    }

    public void StartStepping()
    {
        if (!isFollowingAnimPoint)
        {
            // Ignored while a step is under way or an animation mode is on.
            if (Lerp == 1)
            {
                OldPosition = transform.position;
                Lerp = 0;

                // Each new step resets speed, height, reach and Sneak to their defaults, so
                // per-step tuning must be set after this call.
                speed = DefaultSpeed;
                height = DefaultHeight;
                GoalMaxDistance = DefaultGoalMaxDistance;
                Sneak = false;
            }
        }
    }
    public void StartSteppingAnim(bool sitting = false, bool galloping = false)
    {
        isFollowingAnimPoint = true;
        isSitting = sitting;
        isGalloping = galloping;
    }

    public void StopSteppingAnim()
    {
        isFollowingAnimPoint = false;
        isSitting = false;
        isGalloping = false;

        // Grounding restarts from where the animation left the hoof.
        StandingPosition = transform.position;
    }

    public void GoForImportantGoal(Transform Goal, Vector3 offset)
    {
        ImportantGoal = Goal;
        // offset is in the goal's local space and is applied through TransformPoint each frame.
        ImportantOffset = offset;
    }



}
