/*
 * Moves and steers a rigidbody body from keyboard input without stepping individual legs. Update
 * sets rig damping from how far the damped object's forward has drifted from its source's, pitches
 * the body to the terrain, stores the input direction and turns toward it while grounded.
 * FixedUpdate applies hover lift and the movement force with that stored direction. Holding left
 * Shift raises the force multiplier.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class MovingTest : MonoBehaviour
{
    [SerializeField, Range(1,1050)] private float velocityRIG = 750; 
    private float height = 2.45f;
    private float force = 374;
    private float RotateLenght = 2.7f;
    [SerializeField] private Transform FrontPoint;
    [SerializeField] private Transform BackPoint;

    Vector3 direction;
    Rigidbody rig;
    [SerializeField] private DampedTransform damp;
    void Start()
    {
        rig = GetComponent<Rigidbody>();
    }

    void Update()
    {
        Vector3 constrainedForward = damp.data.constrainedObject.forward;
        Vector3 driverForward = damp.data.sourceObject.forward;

        // For unit forwards, aligned gives 1, 60° apart gives 0.5, and 90° or more gives 0, so
        // damping weakens as the two diverge.
        damp.data.dampRotation = Mathf.Clamp01(Vector3.Dot(constrainedForward, driverForward));

        RotatePony();

        direction = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

        if (direction.magnitude >= 1)
        {
            direction.Normalize();
        }

        // Input below 0.1 does not turn the body, and turning also needs ground within 2.45 units.
        if (direction.magnitude > 0.1f)
        {
            if (CheckGround(1))
            {
                float angle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
                Vector3 eu = transform.rotation.eulerAngles;
                eu.y = angle;
                // Covers half the remaining yaw each frame and keeps the current pitch and roll.
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(eu), 0.5f);
            }
        }

        if(Input.GetKey(KeyCode.LeftShift))
        {
            velocityRIG = 1050;
        }
        else
        {
            velocityRIG = 750;
        }
    }

    void FixedUpdate()
    {
        Hover();

        float speed = direction.magnitude * velocityRIG;

        if (direction.magnitude < 0.5f)
        {
            // Below half input the multiplier is fixed at 227, so 0.4 input gives a speed of 90.8.
            // Above that it is magnitude × 750, or × 1050 with Shift held.
            speed = 227 * direction.magnitude;
        }

        rig.AddForce(direction * Time.deltaTime * speed, ForceMode.Force);
    }

    void Hover()
    {
        if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit))
        {
            float rot = transform.localRotation.eulerAngles.x;
            if (rot >= 180)
            {
                rot -= 360;
            }
            // Each degree of pitch, up to 25, removes 2 from the base of 374. For example, 20°
            // gives 334, which becomes 167 at 2 units above the ground.
            rot = force - Mathf.Clamp(Mathf.Abs(rot), 0, 25) * 2;

            float proportionalHeight = Mathf.Abs(1 / Vector3.Distance(hit.point, transform.position));
            rig.AddForce(Vector3.up * rot * proportionalHeight, ForceMode.Force);
        }
    }

    /// <summary>
    /// Casts from the front and back points along the body's down axis. A ray that misses at
    /// RotateLenght is retried at twice that length. The body then pitches about local x by the
    /// front-minus-back distance in degrees.
    /// </summary>
    bool RotatePony()
    {
        bool hitDown = false;

        float lenght = RotateLenght;

        Vector3 frontPoint = FrontPoint.position;
        Vector3 backPoint = BackPoint.position;

        float rot1 = lenght * 2;
        if (Physics.Raycast(frontPoint, transform.TransformDirection(Vector3.down), out RaycastHit hit1, lenght))
        {
            Debug.DrawLine(frontPoint, hit1.point, Color.red);
            rot1 = Vector3.Distance(frontPoint, hit1.point);
            hitDown = true;
        }
        else
        {
            Debug.DrawLine(frontPoint, frontPoint + transform.TransformDirection(Vector3.down) * lenght, Color.green);
            if (Physics.Raycast(frontPoint, transform.TransformDirection(Vector3.down), out hit1, rot1))
            {
                rot1 = Vector3.Distance(frontPoint, hit1.point);
            }
        }

        float rot2 = lenght * 2;
        if (Physics.Raycast(backPoint, transform.TransformDirection(Vector3.down), out RaycastHit hit2, lenght))
        {
            Debug.DrawLine(backPoint, hit2.point, Color.red);
            rot2 = Vector3.Distance(backPoint, hit2.point);
            hitDown = true;
        }
        else
        {
            Debug.DrawLine(backPoint, backPoint + transform.TransformDirection(Vector3.down) * lenght, Color.green);
            if (Physics.Raycast(backPoint, transform.TransformDirection(Vector3.down), out hit2, rot2))
            {
                rot2 = Vector3.Distance(backPoint, hit2.point);
            }
        }

        transform.Rotate(Vector3.right * (rot1 - rot2), Space.Self);

        return hitDown;
    }

    bool CheckGround(float add = 1)
    {
        Vector3 point = transform.position;

        if (Physics.Raycast(point, Vector3.down, out RaycastHit hit, height * add))
        {
            Debug.DrawLine(point, hit.point, Color.red);
            return true;
        }
        else
        {
            Debug.DrawLine(point, point + (Vector3.down * height * add));
        }

        return false;
    }
}
