/*
 * Moves a single leg target in one of two modes. It either eases toward an animation target until
 * it touches the ground, or it arcs from its last planted spot to a goal offset by input while
 * Lerp is below 1, and otherwise sticks to the ground under startPos. Lerp equal to 1 means the
 * leg is planted. SetNewPosition() begins a step, and SetNewPosition(bool) switches between
 * following the animation and stepping.
 */
using UnityEngine;

public class NewLegTest : MonoBehaviour
{
    [SerializeField]
    private float Lerp = 1;
    [SerializeField]
    [Range(0, 4)]
    private float speed = 2.5f;
    [SerializeField]
    [Range(1, 5)]
    private float H = 2.25f;
    [Range(0, 1)]
    private float HoofHeightAboveGround = 0.175f;
    [SerializeField]
    [Range(0, 2)]
    private float up = 0.17f;
    [SerializeField]
    [Range(0f, 1f)]
    private float height = 0.375f;
    [SerializeField]
    [Range(0f, 1f)]
    private float slowdown = 0.5f;
    [SerializeField]
    [Range(0, 5)]
    private float length = 0.5f;
    [SerializeField]
    [Range(0, 6)]
    private float maxDistance = 0.66f;

    [SerializeField]
    private Transform AnimTarget;
    [SerializeField]
    private Transform goal;

    public float lerp { get { return Lerp; } set { Lerp = value; } }
    public float Speed { set { speed = value; } }
    private float angle;
    public float goalDistance => Vector3.Distance(transform.position, goal.position);


    private Vector3 CurrentPosition, OldPosition;
    void Start()
    {
        CurrentPosition = transform.position;
    }

    private Vector3 direction;
    
    public Vector3 startPos;

    private void OnEnable()
    {
        // Casting point 1.5 above the leg. SetOnGround rays down from here only as far as H, so
        // ground lower than that is not found and the leg stays where it is.
        startPos = transform.position + Vector3.up * 1.5f;
    }
   
    private bool followAnim;

    private void Update()
    {
        if (followAnim)
        {
            // A rate of 30 × deltaTime closes about half the gap per frame at 60 fps.
            Vector3 currentPosition = Vector3.Lerp(transform.position, AnimTarget.position, Time.deltaTime * 30);
            transform.position = currentPosition;

            if (CheckGround())
            {
                // Touching down turns off animation following and recaptures startPos above the
                // current spot before snapping down.
                SetNewPosition(false);
                SetOnGround();
            }
        }
        else
        {
            if (Lerp == 1)
            {
                SetOnGround();
            }

            direction = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

            if (direction.magnitude >= 1f)
                direction.Normalize();

            // The goal offset is the input scaled by length, so full input places the goal 0.5
            // from its parent.
            goal.localPosition = goal.InverseTransformDirection( direction * length);
            if(direction.magnitude > 0) angle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;

            if (Lerp < 1)
            {
                CurrentPosition = goal.position;
                Vector3 currentPosition = Vector3.Lerp(OldPosition, CurrentPosition, Lerp);
                // The arc height peaks at Lerp 0.5, where sin(0.5π) × 0.375 gives 0.375 up.
                currentPosition += Vector3.up * Mathf.Sin(Lerp * Mathf.PI) * height;
                transform.position = currentPosition;
                // Clamp01 makes Lerp land on exactly 1, which the equality checks rely on to
                // detect a planted leg.
                Lerp = Mathf.Clamp01(Lerp + Time.deltaTime * speed);

                // In these two windows part of the advance is taken back. With slowdown 0.5 the
                // step moves at half speed there, lingering near lift-off and touch-down.
                if (Lerp > 0.1f && Lerp < 0.3f || Lerp > 0.7f && Lerp < 0.9f)
                {
                    Lerp = Mathf.Clamp01(Lerp - Time.deltaTime * speed * slowdown);
                }


                angle = Mathf.Atan2(transform.root.forward.x, transform.root.forward.z) * Mathf.Rad2Deg;
                startPos = transform.position + Vector3.up * 1.5f;
            }
        }
    }
    public void ResetLerp()
    {
        Lerp = 1;
    }

    public void SetNewPosition()
    {
        // A step only starts from a planted leg; calls made mid-step just retarget the end point.
        if (Lerp == 1)
        {
            OldPosition = transform.position;
            CurrentPosition = goal.position;
            Lerp = 0;
            speed = 3;
        }
        else CurrentPosition = goal.position;

        
    }

    public void SetNewPosition(bool anim)
    {
        followAnim = anim;

        if (!anim)
        {
            startPos = transform.position + Vector3.up * 1.5f;
        }
    }

    private bool SetOnGround()
    {
        RaycastHit hit;
        if (Physics.Raycast(startPos, Vector3.down, out hit,  H))
        {
            transform.position = hit.point + Vector3.up * up;
            return true;
        }
        return false;
    }

    private bool CheckGround()
    {
        RaycastHit hit;
        Vector3 hoofG = transform.position;
        if (Physics.Raycast(hoofG, Vector3.down, out hit, HoofHeightAboveGround))
        {
            Debug.DrawLine(hoofG, hit.point, Color.red);
            return true;
        }
        Debug.DrawLine(hoofG, hoofG + Vector3.down * HoofHeightAboveGround);
        return false;
    }




}
