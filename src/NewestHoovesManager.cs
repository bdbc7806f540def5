/*
 * Chooses which hooves step, and how, from the body's horizontal speed: below 2.5 it walks, below
 * 4 it trots, and at 4 or more it does neither. Walking moves one hoof at a time in the order 3,
 * 1, 2, 0. Trotting moves the diagonal pairs 0 with 2 and 1 with 3, adding a small hop.
 * CurrentHoof and NextHoof carry the sequence between frames. Indices up to 3 are used directly,
 * so Hooves must hold four entries.
 */
using UnityEngine;

public class NewestHoovesManager : MonoBehaviour
{
    [SerializeField]
    public NewestHoofControl[] Hooves;

    private float LegStepDistance = 0.5f;

    private Rigidbody rig;

    [SerializeField]
    private float TrotHopForce = 4;

    private float MaxWalkSpeed = 2.5f;
    private float MaxTrotSpeed = 4;

    private int NextHoof = 2;
    private int CurrentHoof;

    private bool Hopped0, Hopped1;

    void Start()
    {
        rig = GetComponent<Rigidbody>();
    }

    void Update()
    {
        Vector3 vel = rig.linearVelocity;
        vel.y = 0;
        if (vel.magnitude < MaxWalkSpeed)
        {
            Walk();
        }
        else if(vel.magnitude < MaxTrotSpeed)
        {
            Trot();
        }
    }

    private void Walk()
    {


        Hooves[0].slowdown = 0.5f;
        Hooves[1].slowdown = 0.5f;
        Hooves[2].slowdown = 0.5f;
        Hooves[3].slowdown = 0.5f;

        bool onGround = true;
        foreach (NewestHoofControl hoof in Hooves)
        {
            if (hoof.lerp != 1)
            {
                onGround = false;
                break;
            }
        }

        if(onGround)
        {
            // With every hoof planted, the one farthest from its goal steps first; on a tie the
            // lower index is kept.
            int distantHoof = 0;

            float distance = Hooves[distantHoof].goalDistance;

            for (int i = 1; i < Hooves.Length; i++)
            {
                if (Hooves[i].goalDistance > distance)
                {
                    distantHoof = i;
                    distance = Hooves[distantHoof].goalDistance;
                }
            }

            if(Hooves[distantHoof].goalDistance > LegStepDistance)
            {
                
                Hooves[distantHoof].StartStepping();
                CurrentHoof = distantHoof;
                NextHoof = WalkNextHoof(distantHoof);
            }
        }
        else
        {
            int distantHoof = 0;

            float distance = Hooves[distantHoof].goalDistance;

            for (int i = 1; i < Hooves.Length; i++)
            {
                if (Hooves[i].goalDistance > distance)
                {
                    distantHoof = i;
                    distance = Hooves[distantHoof].goalDistance;
                }
            }

            // Once the current step is half done, the next hoof in order goes if it has drifted
            // past 0.5. Otherwise the farthest hoof goes, and the current step is sped up to 4.
            if (Hooves[CurrentHoof].lerp >= 0.5f)
            {
                if (Hooves[NextHoof].goalDistance > LegStepDistance)
                {
                    Hooves[NextHoof].StartStepping();
                    CurrentHoof = NextHoof;
                    NextHoof = WalkNextHoof(CurrentHoof);
                }
                else if (distance > LegStepDistance)
                {
                    Hooves[CurrentHoof].speed = 4;
                    Hooves[distantHoof].StartStepping();
                    CurrentHoof = distantHoof;
                    NextHoof = WalkNextHoof(distantHoof);
                }
            }
            else
            {
                // Early in a step, another hoof is pushed only if it lags by more than 0.75;
                // StartStepping ignores a hoof that is already stepping.
                if (distance > LegStepDistance * 1.5f)
                {
                    
                    Hooves[CurrentHoof].speed = 4;
                    Hooves[distantHoof].StartStepping();
                }
            }
        }

    }
    private int WalkNextHoof(int hoof)
    {
        switch (hoof)
        {
            // Walk order is 3, 1, 2, 0, then back to 3; any other value gives −1.
            case 3:
                return 1;
            
            case 1:
                return 2;
                
            case 0: 
                return 3;

            case 2:
                return 0;

            default:
                return -1;
        }

     

    }

    private void Trot()
    {
        bool fastStep = false;

        if (CurrentHoof == 0 || CurrentHoof == 1)
        {
            // When the next hoof is far behind (goal past 1.0), the current diagonal pair hurries
            // instead of taking the normal trot settings.
            if (Hooves[NextHoof].goalDistance > LegStepDistance * 2)
            {
                Hooves[CurrentHoof].speed = 4;
                Hooves[CurrentHoof].slowdown = 0.4f;

                Hooves[CurrentHoof + 2].speed = 4;
                Hooves[CurrentHoof + 2].slowdown = 0.4f;

                fastStep = true;
            }
        }

        if (!fastStep)
        {
            // Trot tuning is reapplied every frame, because StartStepping resets speed, height and
            // reach to walking defaults for any hoof that begins a step.
            foreach (NewestHoofControl hoof in Hooves)
            {
                hoof.speed = 2.4f;
                hoof.slowdown = 0.7f;
                hoof.height = 0.8f;
                hoof.goalMaxDistance = 0.8f;
            }
        }

        // When hoof 0 is 74% through its step, pair 1 and 3 begins. One upward impulse is added
        // per step of hoof 0, and it is re-armed when that hoof lands.
        if (Hooves[0].lerp >= 0.74f)
        {
            Hooves[1].StartStepping();
            Hooves[3].StartStepping();
            CurrentHoof = 1;
            NextHoof = 0;

            if(Hopped0 == false)
            {
                if (Hooves[0].lerp != 1)
                {
                    rig.AddForce(Vector3.up * TrotHopForce, ForceMode.Impulse);
                    Hopped0 = true;
                }
            }
        }
        if (Hooves[1].lerp >= 0.74f)
        {
            Hooves[0].StartStepping();
            Hooves[2].StartStepping();
            CurrentHoof = 0;
            NextHoof = 1;

            if (Hopped1 == false)
            {
                if (Hooves[1].lerp != 1)
                {
                    rig.AddForce(Vector3.up * TrotHopForce, ForceMode.Impulse);
                    Hopped1 = true;
                }
            }
        }

        if(Hooves[0].lerp == 1)
        {
            Hopped0 = false;
        }
        if (Hooves[1].lerp == 1)
        {
            Hopped1 = false;
        }
    }
}
