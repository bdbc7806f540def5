/*
 * Drives a four-legged rig's leg stepping each frame by picking a walk, trot or gallop pattern
 * from speed and telling each HoofControl when to step. For the player the pick comes from the
 * Rigidbody's horizontal velocity and the "Run" button; for AI it comes from the NavMeshAgent's
 * speed against the Enemy's thresholds, unless FollowAnimation is set, which puts every hoof into
 * its sitting animation. Walk steps one hoof at a time in a fixed order, Trot steps diagonal pairs
 * with a hop, and gallop hands the legs to animation. The Animator's "Gallop" bool records whether
 * gallop was entered, so entering and leaving it run once per change.
 */
using UnityEngine;
using UnityEngine.AI;

public class HoovesManager : MonoBehaviour
{
    /// <summary>
    /// Index of the hoof due to step after CurrentHoof; it starts at 2, a valid index, so Trot can
    /// read Hooves[NextHoof] before Walk has ever set it.
    /// </summary>
    private int NextHoof = 2;
    [SerializeField] public HoofControl[] Hooves;
    /// <summary>
    /// A hoof whose goalDistance exceeds this must step; Walk also uses 1.5x (0.99) as the speed-up
    /// limit and Trot uses 2x (1.32).
    /// </summary>
    private float LegStepDistance = 0.66f;
    private float TrotHopForce = 4f;
    private float MaxWalkSpeed = 2.5f;
    private float MaxTrotSpeed = 4f;

    private CameraPivotCtrl CameraCtrl;
    private Rigidbody rig;
    private NavMeshAgent agent;
    private Animator anim;
    public bool FollowAnimation = false;
    private int CurrentHoof = 0;
    private bool isPlayer = false;
    private bool gallop = false;
    /// <summary>
    /// Hopped0 and Hopped1 allow one hop per step of hoof 0 and hoof 1; each clears when that
    /// hoof's lerp reaches 1.
    /// </summary>
    private bool Hopped0 = false;
    private bool Hopped1 = false;
    /// <summary>
    /// Counts up from the first frame and is never reset, so it only delays the player's first walk
    /// steps by 0.5 seconds.
    /// </summary>
    private float timer = 0;

    private void Awake()
    {
        if (!isPlayer)
        { agent = GetComponentInChildren<NavMeshAgent>(); }
    }

    private void Start()
    {
        rig = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
        CameraCtrl = FindAnyObjectByType<CameraPivotCtrl>();
        // The player is told apart from AI only by having a PlayerControl component.
        isPlayer = TryGetComponent(out PlayerControl player);
    }


    private void Update()
    {

        Vector3 velocity = rig.linearVelocity;
        // Dropping the vertical part keeps trot hops and falls from counting toward walk, trot or
        // gallop speed.
        velocity.y = 0;
        timer += Time.deltaTime;

        if (isPlayer)
        {
            if (velocity.magnitude < MaxWalkSpeed) //Walk, if speed < 2.5
            {
                // No walk steps while the "Leap" bool is set.
                if (!anim.GetBool("Leap") && timer > 0.5f)
                {
                    Walk();
                }
                // A still-set "Gallop" bool here means gallop just ended: it is cleared at once,
                // so the stop and camera reset below happen on this frame only.
                if (anim.GetBool("Gallop"))
                {
                    anim.SetBool("Gallop", false);
                    gallop = true;
                }
                else { gallop = false; }
                if (gallop)
                {
                    AllStopSteppingAnim();
                    CameraCtrl.GallopOffset(false);
                }
                
            }
            else if (velocity.magnitude < MaxTrotSpeed) //Trot, if speed >= 2.5, && speed < 4
            {
                if (!anim.GetBool("Leap"))
                {
                    Trot();
                }
                if (anim.GetBool("Gallop"))
                {
                    anim.SetBool("Gallop", false);
                    gallop = true;
                }
                else { gallop = false; }
                if (gallop)
                {
                    AllStopSteppingAnim();
                    CameraCtrl.GallopOffset(false);
                }
                
            }
            else if (Input.GetButton("Run")) //Gallop, if speed >= 4
            {
                // Only the first gallop frame finds the bool unset, so the gallop animations and
                // the camera delay start once, not every frame.
                if (anim.GetBool("Gallop"))
                { gallop = false; }
                else { anim.SetBool("Gallop", true); gallop = true; }
                if (gallop)
                {
                    AllStartGallopingAnim();

                    // The offset is applied 0.5 seconds later through GallopCameraDelay, which
                    // skips it if gallop ended in between.
                    Invoke("GallopCameraDelay", 0.5f);
                }
            }
        }
        else//AI
        {
            if (!FollowAnimation)
            {
                // Thresholds are checked with <=, so a speed equal to WalkSpeed walks, and a speed
                // above GallopSpeed runs no pattern.
                if (agent.speed <= GetComponent<Enemy>().WalkSpeed) //Walk
                {
                    Walk();
                    if (anim.GetBool("Gallop"))
                    {
                        anim.SetBool("Gallop", false);
                        gallop = true;
                    }
                    else { gallop = false; }
                    if (gallop) { AllStopSteppingAnim(); }
                    
                }
                else if (agent.speed <= GetComponent<Enemy>().TrotSpeed) //Trot
                {
                    Trot();
                    if (anim.GetBool("Gallop"))
                    {
                        anim.SetBool("Gallop", false);
                        gallop = true;
                    }
                    else { gallop = false; }
                    if (gallop)
                    {
                        AllStopSteppingAnim();
                    }
                }
                else if (agent.speed <= GetComponent<Enemy>().GallopSpeed) //Gallop
                {
                    if (anim.GetBool("Gallop"))
                    { gallop = false; }
                    else
                    { anim.SetBool("Gallop", true); gallop = true; }
                    if (gallop)
                    {
                        // AI gallop uses the plain stepping animation rather than the galloping
                        // one used for the player.
                        AllStartSteppingAnim();
                    }
                }
            }
            else
            {
                AllStartSittingAnim();
            }
        }
    }

    private void GallopCameraDelay()
    {
        if (anim.GetBool("Gallop"))
        {
            CameraCtrl.GallopOffset(true);
        }
    }

    private void GallopDelay()
    {
        Vector3 velocity = rig.linearVelocity;
        velocity.y = 0;
        if (velocity.magnitude >= MaxTrotSpeed)
        {
            AllStartGallopingAnim();
        }
    }

    #region Leg Stepping Patterns
    /// <summary>
    /// Indexes 0 to 3 are used directly, so Hooves must hold at least four entries.
    /// </summary>
    private void Walk()
    {
        Hooves[0].slowdown = 0.5f;
        Hooves[1].slowdown = 0.5f;
        Hooves[2].slowdown = 0.5f;
        Hooves[3].slowdown = 0.5f;

        bool idleState = true;

        // The gait counts as idle only when every hoof has a lerp of exactly 1, meaning none is
        // mid-step.
        foreach (HoofControl hoof in Hooves)
        {
            if (hoof.lerp != 1)
            {
                idleState = false;
                break;
            }
        }

        if (idleState) // if everythings just starting, the outermost leg steps first
        {
            // Finds the hoof farthest from its goal; for distances 0.2, 0.9, 0.4, 0.7 it picks
            // index 1, and 0.9 > 0.66 starts a step there.
            int biggestIndex = 0;
            float biggestDist = Hooves[biggestIndex].goalDistance;
            for (int i = 1; i < Hooves.Length; i++)
            {
                if (Hooves[i].goalDistance > biggestDist)
                {
                    biggestIndex = i;
                    biggestDist = Hooves[biggestIndex].goalDistance;
                }
            }
            if (Hooves[biggestIndex].goalDistance > LegStepDistance)
            {
                Hooves[biggestIndex].StartStepping();
                CurrentHoof = biggestIndex;
                NextHoof = WalkNextHoof(biggestIndex);
            }
        }
        else
        {
            int biggestIndex = 0;
            float biggestDist = Hooves[biggestIndex].goalDistance;
            for (int i = 1; i < Hooves.Length; i++)
            {
                if( Hooves[i].goalDistance > biggestDist )
                {
                    biggestIndex = i;
                    biggestDist = Hooves[biggestIndex].goalDistance;
                }
            }
            // A new step starts only once the current one is half done, so at most two hooves
            // overlap in walk.
            if (Hooves[CurrentHoof].lerp >= 0.5f) //if current hoof is past mid-step and next one needs to move
            {
                if( Hooves[NextHoof].goalDistance > LegStepDistance)
                {
                    Hooves[NextHoof].StartStepping();
                    CurrentHoof = NextHoof;
                    NextHoof = WalkNextHoof(CurrentHoof);
                }
                else if(biggestDist > LegStepDistance ) //next hoof doesnt need to move, but some other hoof does
                {
                    // The current hoof is hurried to speed 4 so it finishes while the farthest
                    // hoof takes over out of order.
                    Hooves[CurrentHoof].speed = 4f;
                    Hooves[biggestIndex].StartStepping();
                    CurrentHoof = biggestIndex;
                    NextHoof = WalkNextHoof(biggestIndex);
                }
            }
            else //if current hoof is not past mid-step
            {
                // With the step under half done, a hoof more than 0.99 from its goal makes the
                // current hoof hurry instead of starting another.
                if (biggestDist > LegStepDistance * 1.5f)//speed up if current one is super stretched
                {
                    Hooves[CurrentHoof].speed = 4f;
                }
            }
        }
    }

    /// <summary>
    /// Gives the walk order 0, 3, 1, 2, then back to 0; any index outside 0 to 3 gives -1.
    /// </summary>
    private int WalkNextHoof(int hoof)
    {
        switch (hoof)
        {
            default: { return -1; }
            case 0: { return 3; }
            case 1: { return 2; }
            case 2: { return 0; }
            case 3: { return 1; }
        }
    }

    private void Trot()
    {
        // Hoof 0 pairs with 2 and hoof 1 with 3; when the next pair is over 1.32 behind, the
        // current pair is sped up, otherwise every hoof goes back to trot defaults.
        if ((CurrentHoof == 0 || CurrentHoof == 1) && Hooves[NextHoof].goalDistance > LegStepDistance * 2f)
        {
            Hooves[CurrentHoof].speed = 4f;
            Hooves[CurrentHoof].slowdown = 0.4f;
            Hooves[CurrentHoof + 2].speed = 4f;
            Hooves[CurrentHoof + 2].slowdown = 0.4f;

        }
        else //reset speeds
        {
            foreach (HoofControl hoof in Hooves)
            {
                hoof.speed = 2.4f;
                hoof.slowdown = 0.7f;
                hoof.height = 0.8f;
                hoof.goalMaxDistance = 0.8f;
            }
        }

        // When hoof 0 passes 0.74 of its step, pair 1 and 3 starts; the block below does the
        // reverse, so the pairs alternate.
        if (Hooves[0].lerp >= 0.74f) //front foot has passed 3/4 of its movement
        {
            Hooves[1].StartStepping();
            Hooves[3].StartStepping();
            CurrentHoof = 1;
            NextHoof = 0;
            // A hoof resting at lerp 1 could still be at or above 0.74, so this check limits the
            // hop to a step in progress.
            if (!Hopped0 && Hooves[0].lerp != 1)
            {
                //hop
                if (isPlayer)
                {
                    // Player hops are real physics impulses; AI hops only fire the Animator "hop"
                    // trigger.
                    rig.AddForce(Vector3.up * TrotHopForce, ForceMode.Impulse);
                }
                else
                {
                    anim.SetTrigger("hop");
                }
                
                Hopped0 = true; 
            }
        }

        if (Hooves[1].lerp >= 0.74f) //back foot has passed 3/4 of its movement
        {
            Hooves[0].StartStepping();
            Hooves[2].StartStepping();
            CurrentHoof = 0;
            NextHoof = 1;
            if (!Hopped1 && Hooves[1].lerp != 1)
            {
                //hop
                if (isPlayer)
                {
                    rig.AddForce(Vector3.up * TrotHopForce, ForceMode.Impulse);
                }
                else
                {
                    anim.SetTrigger("hop");
                }
                Hopped1 = true;
            }
        }

        //reset hopping
        if (Hooves[0].lerp == 1)
        { Hopped0 = false; }
        if (Hooves[1].lerp == 1)
        { Hopped1 = false; }
    }

    /// <summary>
    /// Thin wrappers that pass one hoof's index, or all four, to HoofControl's animation start and
    /// stop calls.
    /// </summary>
    public void StartSteppingAnim(int id)
    {
        Hooves[id].StartSteppingAnim();
    }
    public void StopSteppingAnim(int id)
    {
        Hooves[id].StopSteppingAnim();
    }
    public void AllStartSteppingAnim()
    {
        foreach (HoofControl hoof in Hooves)
        {
            hoof.StartSteppingAnim();
        }
    }
    /// <summary>
    /// Sitting passes true as the first flag and galloping passes true as the second; plain
    /// stepping passes neither.
    /// </summary>
    public void AllStartSittingAnim()
    {
        foreach (HoofControl hoof in Hooves)
        {
            hoof.StartSteppingAnim(true);
        }
    }

    public void AllStartGallopingAnim()
    {
        foreach (HoofControl hoof in Hooves)
        {
            hoof.StartSteppingAnim(false, true);
        }
    }
    public void AllStopSteppingAnim()
    {
        foreach (HoofControl hoof in Hooves)
        {
            hoof.StopSteppingAnim();
        }
    }

    /// <summary>
    /// Same hop as the one Trot performs.
    /// </summary>
    private void HopAnim()
    {
        if (isPlayer)
        {
            rig.AddForce(Vector3.up * TrotHopForce, ForceMode.Impulse);
        }
        else
        {
            anim.SetTrigger("hop");
        }
    }
    
    #endregion
}
