/*
 * Drives a rigidbody body from keyboard input and decides when each of its LegTest feet starts a
 * step. Update tracks whether the body is grounded, pitches it to the terrain, sets the rig
 * damping, pushes speed-based step settings into every leg and then picks a gait from the body's
 * speed. FixedUpdate applies hover lift and a movement force along the direction that Update
 * stored last. Walk and Trot share currentHoof and nextHoof, which NextHoof advances in the order
 * 0→2→1→3→0. Hooves is indexed 0–3 directly, so it needs at least four entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;

public class LegManagerTest : MonoBehaviour
{
    [SerializeField, Range(0, 500)] private float WalkSpeed = 227;
    /// <summary>
    /// Copied into Time.timeScale every frame, so 0.5 runs the whole game at half speed.
    /// </summary>
    [SerializeField, Range(0, 1)] private float RealTime = 1;
    [SerializeField] private Transform FrontPoint;
    [SerializeField] private Transform BackPoint;
    [SerializeField, Range(1, 5)] private float RotateLenght = 2.7f;
    [SerializeField, Range(1, 5)] private float height = 1f;
    [SerializeField, Range(10, 700)] private float force = 10;
    [SerializeField, Range(1, 20)] private float Jumpforce = 5;
    [SerializeField, Range(1, 50)] private float hop = 5;
    [SerializeField, Range(0, 1)] private float velocity = 0.355f;
    [SerializeField, Range(1, 550)] private float velocityRIG = 125; 
    [SerializeField] private float BackLegStepDistance = 0.66f;
    [SerializeField] private List<Transform> go = new();
    [SerializeField] private DampedTransform damp;
    [SerializeField] private Transform HightPoint;
    [SerializeField] private List<LegTest> Hooves = new();
    [SerializeField] private List<Transform> Points = new(); 
    [SerializeField] private Transform root;
    [SerializeField] private Transform ForwardPoint;

    Vector3 direction;
    Rigidbody rig;

    bool h0;
    bool h1;
    bool h2;
    bool h3;

    int nextHoof = 2;
    int currentHoof;

    bool inAir;
    public float angle;

    /// <summary>
    /// Each flag lets Trot apply one hop per step of hoof 0 or hoof 1, and is cleared once that
    /// hoof's lerp is back at 1.
    /// </summary>
    bool hop0;
    bool hop1;

    public bool air
    {
        get
        {
            return inAir;
        }
    }

    void Start()
    {
        rig = GetComponent<Rigidbody>();
        h0 = h1 = h2 = h3 = false;
    }

    /// <summary>
    /// Each of FrontPoint and BackPoint casts along the body's own down axis, first up to
    /// RotateLenght and, on a miss, up to twice that; a second miss leaves the distance at twice
    /// RotateLenght. The front-minus-back difference is applied as degrees about local x on each
    /// call, so front 1.0 and back 1.4 turns the body by −0.4°. Returns true if either short ray
    /// hit.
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

    void FixedUpdate()
    {
        Hover();

        // The force scales with the square of input magnitude: at 0.4 input the speed is 227 × 0.4
        // = 90.8, and the force is 0.4 × 90.8 ≈ 36 times the fixed time step.
        float speed = direction.magnitude * velocityRIG;

        if(direction.magnitude < 0.5f)
        {
            speed = WalkSpeed * direction.magnitude;
        }

        rig.AddForce(direction * Time.deltaTime * speed, ForceMode.Force);
    }

    void Update()
    {
        Time.timeScale = RealTime;


        if(inAir)
        {
            foreach (LegTest leg in Hooves)
            {
            }
        }

        // The else branch runs only while inAir is still false, so each leg's offset from the body
        // is recorded once, on the first frame off the ground.
        if (CheckGround())
        {
            inAir = false;
            foreach(LegTest leg in Hooves)
            {
                leg.pause = false;
                leg.offset = Vector3.zero;
            }
        }
        else if(!inAir)
        {
            inAir = true;
            foreach (LegTest leg in Hooves)
            {
                leg.offset = leg.transform.position - transform.position;
            }
        }

        RotatePony();

        if (Input.GetKeyDown(KeyCode.Space))
        {
            rig.AddForce(Vector3.up * Jumpforce, ForceMode.Impulse);
        }

        // The distance between the two go transforms sets the damping and can force steps. At 2 or
        // more, all four hooves retarget with dampRotation 0.5. From 1 up to 2, only hooves 2 and
        // 3 retarget with 0.6. Below 1 the damping is 0.9.
        if (Vector3.Distance(go[0].position, go[1].position) >= 1f )
        {
            if(Vector3.Distance(go[0].position, go[1].position) >= 2)
            {
                damp.data.dampRotation = 0.5f;
                Hooves[0].SetNewPosition();
                Hooves[1].SetNewPosition();
                Hooves[2].SetNewPosition();
                Hooves[3].SetNewPosition();

                // Hooves[0].lerp is 0 right after SetNewPosition starts a step from rest, so the
                // impulse fires as that step begins rather than on every frame that the distance
                // stays large.
                if (CheckGround() && Hooves[0].lerp == 0)
                {
                    rig.AddForce(Vector3.up * 2, ForceMode.Impulse);
                }
            }
            else
            {
                damp.data.dampRotation = 0.6f;
                Hooves[2].SetNewPosition();
                Hooves[3].SetNewPosition();
            }
        }
        else
        {
            damp.data.dampRotation = 0.9f;
        }

        if(Input.GetKeyDown(KeyCode.Space))
        {
            h0 = h1 = h2 = h3 = false;
        }

        direction = new Vector3(Input.GetAxis("Horizontal") , 0 , Input.GetAxis("Vertical"));

        if(direction.magnitude >= 1)
        {
            direction.Normalize();
        }

        // Facing changes only on the ground. atan2(x, z) gives 0° for forward input and 90° for
        // right input. Each LegTest copies this public angle while it steps.
        if (direction.magnitude > 0 && !inAir)
        {
            angle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;

            ForwardPoint.rotation = Quaternion.Euler(Vector3.up * angle);
        }

        // Body speed is clamped to 2–3.5 and scaled by 0.23, giving 0.46–0.805 for slowdown and
        // arc height. Speed divides the scaling back out, so at speed 3 each leg gets slowdown
        // 0.69, height 0.69 and speed 3.
        float SpeedPony = rig.linearVelocity.magnitude;

        SpeedPony = Mathf.Clamp(SpeedPony, 2, 3.5f);

        SpeedPony = SpeedPony * 0.23f;

        foreach (LegTest leg in Hooves) {
            leg.Slowdown = SpeedPony;
            leg.Height = SpeedPony;
            leg.Speed = SpeedPony / 0.23f;
        }

        if (rig.linearVelocity.magnitude < 2.5)
        {
            Walk();
            return;
        }

        if (rig.linearVelocity.magnitude < 4)
        {
            Trot();
            return;
        }
        
        Galop(); 
    }

    /// <summary>
    /// Each hoof starts once the one before it passes 0.3 or 0.5. From rest, hoof 0 at 1 starts
    /// hoof 1, whose lerp drops to 0, so hoof 2 does not start yet. Hoof 2, still at 1, starts hoof
    /// 3.
    /// </summary>
    void Galop()
    {
        if (Hooves[0].lerp >= 0.3f)
        {
            Hooves[1].SetNewPosition();
        }
        if (Hooves[1].lerp >= 0.3f)
        {
            Hooves[2].SetNewPosition();
        }
        if (Hooves[2].lerp >= 0.5f)
        {
            Hooves[3].SetNewPosition();
        }
        if (Hooves[3].lerp >= 0.5f)
        {
            Hooves[0].SetNewPosition();
        }
    }

    /// <summary>
    /// Q and E start a leg pair by hand. Automatically, hoof 0 passing 0.725 starts the 1–2 pair
    /// and hoof 1 passing 0.725 starts the 0–3 pair, so the two pairs alternate.
    /// </summary>
    void Trot()
    {
        if(Input.GetKeyDown(KeyCode.Q))
        {
            Hooves[0].SetNewPosition();
            Hooves[3].SetNewPosition();
        }
        if (Input.GetKeyDown(KeyCode.E))
        {
            Hooves[1].SetNewPosition();
            Hooves[2].SetNewPosition();
        }

        if (Hooves[0].lerp >= 0.725f)
        {
            Hooves[1].SetNewPosition();
            Hooves[2].SetNewPosition();
            currentHoof = 1;
            nextHoof = 0;

            // The lerp != 1 check keeps a resting hoof, which also passes the threshold, from
            // causing a hop.
            if(!hop0 && Hooves[0].lerp != 1)
            {
                rig.AddForce(Vector3.up * hop, ForceMode.Impulse);
                hop0 = true;
            }
        }

        if (Hooves[1].lerp >= 0.725f)
        {
            Hooves[0].SetNewPosition();
            Hooves[3].SetNewPosition();
            currentHoof = 0;
            nextHoof = 1;
            
            if (!hop1 && Hooves[1].lerp != 1)
            {
                rig.AddForce(Vector3.up * hop, ForceMode.Impulse);
                hop1 = true;
            }
        }

        if (Hooves[0].lerp == 1) hop0 = false;
        if (Hooves[1].lerp == 1) hop1 = false;

        // Legs freeze while no ground lies within 1.1 × height below the body.
        if (!CheckGround(1.1f))
        {
            foreach (LegTest leg in Hooves)
            {
                leg.pause = true;
            }
        }
        else
        {
            foreach (LegTest leg in Hooves)
            {
                leg.pause = false;
            }
        }
    }

    int NextHoof(int H)
    {
        switch(H)
        {
            case 3:
                return 0;
            case 2:
                return 1;
            case 1:
                return 3;
            case 0:
                return 2;
        }
        return -1;
    }

    /// <summary>
    /// When all legs rest, the hoof farthest from its point steps if its distance exceeds
    /// BackLegStepDistance. During a step, once the current hoof is halfway, the scheduled next
    /// hoof steps if it is far enough; otherwise the farthest hoof steps and the current one speeds
    /// up to 4. Before halfway, the current hoof speeds up only if some hoof lags past 1.5 × the
    /// threshold, which is 0.99 with the default 0.66.
    /// </summary>
    void Walk()
    {
        bool all = true;

        foreach (LegTest leg in Hooves)
        {
            if (leg.lerp != 1f)
            {
                all = false;
                break;
            }
        }

        if (all)
        {
            int ID = 0;
            float maxDistance = Hooves[ID].pointDistance;

            for (int i = 1; i < Hooves.Count; i++)
            {
                if (Hooves[i].pointDistance > maxDistance)
                {
                    ID = i;
                    maxDistance = Hooves[ID].pointDistance;
                }
            }

            if(Hooves[ID].pointDistance > BackLegStepDistance)
            {
                Hooves[ID].SetNewPosition();

                currentHoof = ID;
                nextHoof = NextHoof(ID);
                return;
            }
        }
        else
        {
            int ID = 0;
            float maxDistance = Hooves[ID].pointDistance;

            for (int i = 1; i < Hooves.Count; i++)
            {
                if (Hooves[i].pointDistance > maxDistance)
                {
                    ID = i;
                    maxDistance = Hooves[ID].pointDistance;
                }
            }

            if (Hooves[currentHoof].lerp >= 0.5f && Hooves[nextHoof].pointDistance > BackLegStepDistance)
            {
                Hooves[nextHoof].SetNewPosition();
                currentHoof = nextHoof;
                nextHoof = NextHoof(currentHoof);
                return;
            }

            if (Hooves[currentHoof].lerp >= 0.5f)
            {
                if (maxDistance > BackLegStepDistance)
                {
                    Hooves[currentHoof].Speed = 4;

                    Hooves[ID].SetNewPosition();
                    currentHoof = ID;
                    nextHoof = NextHoof(ID);
                    return;
                }
            }
            else
            {
                if (maxDistance > BackLegStepDistance * 1.5f)
                {
                    Hooves[currentHoof].Speed = 4;
                }
            }
        }
    }

    /// <summary>
    /// Lift is force minus up to 25 for pitch, divided by the distance to the ground. With force
    /// 300, 10° of pitch and ground 2 units down, the lift is (300 − 10) × 0.5 = 145. If the ray
    /// hits nothing, no force is applied.
    /// </summary>
    void Hover()
    {
        if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit))
        {
            // eulerAngles reports 0–360, so 350° becomes −10° before its absolute value is taken.
            float rot = transform.localRotation.eulerAngles.x;
            if (rot >= 180)
            {
                rot -= 360;
            }
            rot = force - Mathf.Clamp(Mathf.Abs(rot),0,25);
            
            float proportionalHeight = Mathf.Abs(1 / Vector3.Distance(hit.point, transform.position));
            rig.AddForce(Vector3.up * rot * proportionalHeight , ForceMode.Force);
        }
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
