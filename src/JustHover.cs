/*
 * Drives a Rigidbody from the horizontal and vertical input axes and holds it up with an upward
 * force at each of four corner offsets. Update reads the input into direction and turns the body
 * toward it relative to the camera. FixedUpdate pushes the body along that camera-relative
 * direction and then applies the corner forces. Hover reads the sibling NewestHoovesManager's
 * Hooves by index 0 to 3, so that component must be present and its order must match the offsets.
 */
using UnityEngine;

public class JustHover : MonoBehaviour
{
    [SerializeField]
    private LayerMask mask;

    [SerializeField]
    private Transform cam;

    private NewestHoovesManager HoovesManager;

    [SerializeField]
    private float UpForce = 85;

    private Rigidbody rig;


    /// <summary>
    /// Local-space corner points for the hover forces, listed in the same order as the hoof indices
    /// passed to Hover.
    /// </summary>
    private Vector3 BackRightOffset = new Vector3(0.47f, 0, -0.6f);
    private Vector3 BackLeftOffset = new Vector3(-0.47f, 0, -0.6f);
    private Vector3 FrontLeftOffset = new Vector3(-0.47f, 0, 0.6f);
    private Vector3 FrontRightOffset = new Vector3(0.47f, 0, 0.6f);

    private float TrotSpeed = 810;

    private float YawSpeed = 4f;

    private float CurrentSpeed;

    

    private Vector3 direction;
    void Start()
    {
        CurrentSpeed = TrotSpeed;
        HoovesManager = GetComponent<NewestHoovesManager>();
        rig = GetComponent<Rigidbody>();
    }

    void Update()
    {
        DirectionSet();

        RotateYawAxis();
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime gives the fixed step. The input magnitude is applied
        // twice here, so a half-tilted stick (0.5) yields a quarter of full thrust.
        rig.AddForce(cam.TransformDirection(direction) * direction.magnitude * Time.deltaTime * CurrentSpeed, ForceMode.Force);

        Hover(0, BackRightOffset);
        Hover(1, BackLeftOffset);
        Hover(2, FrontLeftOffset);
        Hover(3, FrontRightOffset);
    }


    private void RotateYawAxis()
    {
        if(direction.magnitude > 0.1f)
        {
            // Heading of the input in degrees; for example, right-only input (1,0) gives 90.
            // Adding the camera's yaw makes this heading camera-relative.
            float angle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
            Vector3 currentRotation = transform.rotation.eulerAngles;
            if(cam != null)
            {
                Vector3 camForward = cam.TransformDirection(Vector3.forward);
                float camAngle = Mathf.Atan2(camForward.x, camForward.z) * Mathf.Rad2Deg;
                angle += camAngle;
            }

            currentRotation.y = angle;

            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(currentRotation), Time.deltaTime * YawSpeed);
        }
    }

    private void DirectionSet()
    {
        direction = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

        if (direction.magnitude >= 1f)
            direction.Normalize();
    }


    private void Hover(int id, Vector3 vec)
    {
        Vector3 point = transform.TransformPoint(vec);

        RaycastHit hit;

        if(Physics.Raycast(point, Vector3.down, out hit, Mathf.Infinity, mask))
        {
            // Force scales inversely with ray length, so a corner 0.5 above the ground gets 2 × 85
            // = 170.
            float proportionalHeight = Mathf.Abs(1f / Vector3.Distance(hit.point, point));

            if (HoovesManager.Hooves[id].CanReachGround)
            {
                rig.AddForceAtPosition(Vector3.up * UpForce * proportionalHeight, point, ForceMode.Force);
            }
            else
            {
                
                // When the leg is overstretched, the force falls with leg length and is halved; a
                // length of 2 gives 0.5 × 0.5 × 85.
                float clampedMag = Mathf.Clamp01(1f / (GetComponent<NewestHoovesManager>().Hooves[id].LegSystemLength));

                rig.AddForceAtPosition(Vector3.up * UpForce * clampedMag * 0.5f, point, ForceMode.Force);
            }
        }
    }
}
