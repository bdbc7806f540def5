/*
 * Moves one foot between a rest pose snapped to the ground and an arcing step toward a goal
 * transform. A step starts only when SetNewPosition is called at rest, and Update then advances
 * Lerp until it clamps back to 1. The goal follows player input every frame and is lowered onto
 * the ground unless the leg is paused. During a step, the foot's yaw follows the angle of the
 * first LegManagerTest found.
 */
using UnityEngine;

public class LegTest : MonoBehaviour
{
    [SerializeField] private Transform goal;
    [SerializeField] private Transform point;
    /// <summary>
    /// 1 means resting; SetNewPosition sets it to 0 to begin a step.
    /// </summary>
    [SerializeField] private float Lerp = 1;
    [SerializeField, Range(0, 4)] private float speed = 2.5f;
    [SerializeField, Range(1, 5)] private float H = 5f;
    [SerializeField, Range(0, 2)] private float up = 1;
    [SerializeField, Range(0, 1)] private float height = 0.5f;
    [SerializeField, Range(0, 1)] private float slowdown = 0.5f;
    [SerializeField, Range(0, 5)] private float length = 0.5f;
    [SerializeField, Range(0, 6)] private float maxDistance = 0.4f;
    public float Slowdown {set { slowdown = value; } }
    public float Height { set { height = value; } }
    public Vector3 offset = Vector3.zero;

    public float lerp
    {
        get {return Lerp;}
    }

    public float Speed {set {speed = value;} }
    public float Lenght {set {length = value;} }

    public float pointDistance
    {
        get {return Vector3.Distance(transform.position, point.position);}
    }
    private Vector3 CurrentPosition;
    private Vector3 OldPosition;
    private Vector3 direction;
    private float angle;
    public bool pause;

    LegManagerTest legManager;

    void Start()
    {
        CurrentPosition = transform.position;

        legManager = FindFirstObjectByType<LegManagerTest>();
    }

    void Update()
    {
        // A resting foot is placed 'up' above the ground hit by a ray that starts 1.5 above it and
        // reaches H.
        if(Lerp == 1)
        {
            CheckGround();
        }

        direction = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

        if (direction.magnitude >= 1)
        {
            direction.Normalize();
        }

        goal.localPosition = goal.InverseTransformDirection(direction * length);

        if (direction.magnitude > 0)
        {
            angle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        }

        if(!pause)
        {
            CheckGroundGoal();
        }

        // The goal is read again every frame, so the foot follows a moving target.
        // sin(Lerp·π)·height lifts it highest at mid-step.
        if (Lerp < 1)
        {
            CurrentPosition = goal.position;
            Vector3 pos = Vector3.Lerp(OldPosition , CurrentPosition, Lerp);
            pos += Vector3.up * Mathf.Sin(Lerp * Mathf.PI) * height;
            transform.position = pos;

            Lerp = Mathf.Clamp01(Lerp + (Time.deltaTime * speed));

            // Inside the two bands, progress drops to speed × (1 − slowdown). With speed 3,
            // slowdown 0.5 and a 0.02 frame, the foot advances 0.03 instead of 0.06 near lift-off
            // and landing.
            if ((Lerp > 0.1f && Lerp < 0.3f) || (Lerp > 0.7f && Lerp < 0.9f))
            {
                Lerp = Mathf.Clamp01(Lerp - (Time.deltaTime * (speed * slowdown)));
            }

            angle = legManager.angle;

            transform.rotation = Quaternion.Lerp(transform.rotation , Quaternion.Euler(Vector3.up * angle) , Lerp);
        }
    }

    public void SetNewPosition()
    {
        if(Lerp == 1)
        {
            OldPosition = transform.position;
            CurrentPosition = goal.position;
            Lerp = 0;
            // Each new step starts at speed 3 until another script sets Speed.
            speed = 3;
        }
        else
        {
            // A foot already moving keeps its progress and is not restarted.
            CurrentPosition = goal.position;
        }
    }

    bool CheckGround()
    {
        Vector3 point = transform.position + (Vector3.up * 1.5f);

        if (Physics.Raycast(point, Vector3.down, out RaycastHit hit, H))
        {
            transform.position = hit.point + (Vector3.up * up);
            Debug.DrawLine(point, hit.point, Color.red);
            return true;
        }
        else
        {
            Debug.DrawLine(point, point + (Vector3.down * H));
        }

        return false;
    }

    bool CheckGroundGoal()
    {
        Vector3 point = goal.position + (Vector3.up * 1.5f);

        if (Physics.Raycast(point, Vector3.down, out RaycastHit hit, H))
        {
            Vector3 temp = goal.position;
            temp.y = hit.point.y + up;
            goal.position = temp;

            Debug.DrawLine(point, hit.point, Color.red);
            return true;
        }
        else
        {
            Debug.DrawLine(point, point + (Vector3.down * H));
        }

        return false;
    }
}
