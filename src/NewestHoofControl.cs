/*
 * Steps one hoof toward a goal point and keeps it on the ground, while checking its distance to a
 * point above its shoulder. Start builds a GoalPivot and a GoalPoint under the root. Each Update
 * places the goal from input when Player is set, then either snaps a planted hoof down or advances
 * a step. LateUpdate pulls an overstretched hoof back and sets CanReachGround, which JustHover
 * reads for its lift forces. NewestHoovesManager starts steps and tunes speed, height, slowdown
 * and goal reach through the public setters.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;

public class NewestHoofControl : MonoBehaviour
{
    private Transform GoalPoint;
    [SerializeField]
    private TwoBoneIKConstraint IKConstraint;
    [SerializeField]
    private bool Player;

    private float Lerp = 1;

    public bool CanReachGround = true;

    private Vector3 OldPosition;
    private Vector3 StandingPosition;
    private Vector3 CurrentPosition;

    private float Speed = 3;
    private float DefaultSpeed = 3;

    [SerializeField]
    private LayerMask mask;

    private float Height = 0.375f;
    private float DefaultHeight = 0.375f;
    private float Slowdown = 0.5f;
    private float BendAngle = 30;
    private float GoalMaxDistance = 0.5f;
    private float DefaultGoalMaxDistance = 0.5f;
    private float LegSystemMaxLength;
    private float HoofHeightPosition = 0.17f;

    private float HoofHeightAboveGround = 0.175f;

    private Vector3 ShoulderPoint;

    public float lerp { get { return Lerp; } }

    public float goalDistance => Vector3.Distance(transform.position, GoalPoint.position);
    public float LegSystemLength => Vector3.Distance(transform.position, transform.root.TransformPoint(ShoulderPoint));

    public float speed { set { Speed = value; } }

    public float slowdown { set { Slowdown = Mathf.Clamp(value, 0.01f, 0.99f); } }

    public float height { set { Height = value; } }

    public float goalMaxDistance { set { GoalMaxDistance = value; } }

    void Start()
    {
        GameObject goalPivot = new GameObject("GoalPivot (" + name + ")");
        goalPivot.transform.position = transform.position;
        goalPivot.transform.parent = transform.root;

        GoalPoint = new GameObject("GoalPoint (" + name + ")").transform;
        GoalPoint.transform.parent = goalPivot.transform;
        GoalPoint.transform.localPosition = Vector3.zero;

        // Shoulder offset kept in local terms; it is turned into world space through the root each
        // time LegSystemLength is read.
        ShoulderPoint = transform.localPosition + Vector3.up * 2.1f;

        // Point 1.5 above the hoof from which the ground is found; Stepping moves it along with
        // the hoof.
        StandingPosition = transform.position + Vector3.up * 1.5f;

        Vector3 tipPos = IKConstraint.data.tip.position;
        Vector3 rootPos = IKConstraint.data.root.position;

        // Allowed reach is the IK chain's tip-to-root distance plus 0.5. Beyond that, LateUpdate
        // treats the leg as overstretched.
        LegSystemMaxLength = Vector3.Distance(tipPos, rootPos) + 0.5f;
    }

    void Update()
    {
        CheckGround();
        if (Player) MakeGoalDirection();
        // Stored before any move so that LateUpdate can return here if no ground is found.
        CurrentPosition = transform.position;
        
        if (Lerp == 1)
        {
            SetOnGround();
        }
        else
        {
            Stepping();
        }
    }
    private void LateUpdate()
    {
        if(LegSystemLength >= LegSystemMaxLength)
        {
            RaycastHit hit;

            // A ray length of 1.67 reaches just 0.17 below the hoof height that StandingPosition
            // was last taken from, so only ground near that level counts.
            if (Physics.Raycast(StandingPosition, Vector3.down, out hit, HoofHeightPosition + 1.5f, mask))
            {
                transform.position = hit.point + Vector3.up * HoofHeightPosition;
            }
            else
            {
                transform.position = CurrentPosition;
            }

            // A new step starts only if ground lies within 2 units below the shoulder point.
            AdditionalCheck();
            CanReachGround = false;

        }
        else
        {
            CanReachGround = true;
        }
    }

    private void Stepping()
    {
        Vector3 newPosition = Vector3.Lerp(
                                OldPosition,
                                GoalPoint.position,
                                Lerp);
        newPosition += Vector3.up * Mathf.Sin(Lerp * Mathf.PI) * Height;
        transform.position = newPosition;

        Vector3 rotation = transform.localRotation.eulerAngles;
        // Toe bend peaks mid-step: at Lerp 0.5 the hoof tilts −30 degrees about x.
        rotation.x = -Mathf.Sin(Lerp * Mathf.PI) * BendAngle;
        transform.localRotation = Quaternion.Euler(rotation);
        Lerp = Mathf.Clamp01(Lerp + Time.deltaTime * Speed);

        if (Lerp > 0.1f && Lerp < 0.3f || Lerp > 0.7f && Lerp < 0.9f)
        {
            Lerp = Mathf.Clamp01(Lerp - Time.deltaTime * Speed * Slowdown);
        }

        StandingPosition = transform.position + Vector3.up * 1.5f;
    }

    private void MakeGoalDirection()
    {
        Vector3 moveDirection = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

        // Input is turned into camera space, flattened and limited to unit length, so the goal's
        // reach never exceeds GoalMaxDistance.
        moveDirection = Camera.main.transform.TransformDirection(moveDirection);
        moveDirection.y = 0;

        if (moveDirection.magnitude >= 1f)
            moveDirection.Normalize();

        GoalPoint.localPosition = GoalPoint.InverseTransformDirection((moveDirection * GoalMaxDistance));
        RaycastHit hit;
        // Drops the goal onto masked ground from 2 units above, lifted by the hoof height.
        if (Physics.Raycast(GoalPoint.position + Vector3.up * 2, Vector3.down, out hit, Mathf.Infinity, mask))
        {
            GoalPoint.position = hit.point + Vector3.up * HoofHeightPosition;
        }
    }

    private void SetOnGround()
    {
        RaycastHit hit;
        if (Physics.Raycast(StandingPosition, Vector3.down, out hit, Mathf.Infinity, mask))
        {
            transform.position = hit.point + Vector3.up * HoofHeightPosition;
            // Tilts the hoof so that its local up matches the surface normal.
            transform.localRotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
        }
        else print("LOST CONTACT");
    }

    private bool CheckGround()
    {
        RaycastHit hit;
        Vector3 hoofG = transform.position;
        if (Physics.Raycast(hoofG, Vector3.down, out hit, HoofHeightAboveGround, mask))
        {
            Debug.DrawLine(hoofG, hit.point, Color.red);
            return true;
        }
        Debug.DrawLine(hoofG, hoofG + Vector3.down * HoofHeightAboveGround, Color.green);
        return false;
    }

    private void AdditionalCheck()
    {
        RaycastHit hit;
        if(Physics.Raycast(transform.root.TransformPoint(ShoulderPoint), Vector3.down, out hit, 2, mask))
        {
            StartStepping();
        }
    }

    


    public void StartStepping()
    {
        // Ignored while a step is running. A new step resets speed, height and goal reach to their
        // defaults, replacing earlier manager overrides, but keeps slowdown.
        if (Lerp == 1)
        {
            OldPosition = transform.position;
            Lerp = 0;
            speed = DefaultSpeed;
            height = DefaultHeight;
            GoalMaxDistance = DefaultGoalMaxDistance;
        }
    }
}
