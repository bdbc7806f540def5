/*
 * Chooses a gait from rigidbody speed and drives NewLegTest hooves together with an Animator. Walk
 * and Trot schedule hoof steps from each hoof's goalDistance and lerp, sharing currentHoof and
 * nextHoof. At speed 4 or more, the Animator's gallop bool is set instead. Public methods let
 * other callers apply a hop or switch a single hoof by index. Hooves is indexed 0–3 directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class NewLegManager : MonoBehaviour
{
    private Rigidbody rig;
    private Animator anim;
    [SerializeField] private List<NewLegTest> Hooves = new List<NewLegTest>();
    private int currentHoof;
    [SerializeField] private float BackLegStepDistance = 0.66f;
    [SerializeField, Range(1, 5)] private float height = 2.45f;
    private int nextHoof = 2;
    private float hop = 4;

    private bool hop0;
    private bool hop1;

    void Start()
    {
        rig = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
    }

    void Update()
    {
        // Below 2.5 the walk runs, and below 4 the trot. Both clear the gallop flag and call
        // SetNewPosition(false) on every hoof each frame.
        if(rig.linearVelocity.magnitude < 2.5)
        {
            Walk();
            anim.SetBool("gallop", false);
            foreach (NewLegTest leg in Hooves)
            {
                leg.SetNewPosition(false);
            }
        } 
        else if (rig.linearVelocity.magnitude < 4)
        {
            Trot();
            anim.SetBool("gallop", false);
            foreach (NewLegTest leg in Hooves)
            {
                leg.SetNewPosition(false);
            }
        }
        else
        {
            anim.SetBool("gallop", true);

        }
    }
    /// <summary>
    /// Changes the weight of animator layer 1 by deltaTime/10 per frame, so a full change from 0 to
    /// 1 takes about 10 seconds. Each loop ends once the weight reaches its bound.
    /// </summary>
    IEnumerator changeWeight(bool up)
    {        
        if(up) 
        { 
            while(anim.GetLayerWeight(1) < 1)
            {
                float weigth = anim.GetLayerWeight(1);
				anim.SetLayerWeight(1, weigth + Time.deltaTime / 10);
                yield return null;
            }
        }
        else
        {
			while (anim.GetLayerWeight(1) > 0)
			{
				float weigth = anim.GetLayerWeight(1);
				anim.SetLayerWeight(1, weigth - Time.deltaTime / 10);
				yield return null;
			}
		}
    }

    /// <summary>
    /// Walk order is 0→2→1→3→0. Any other input returns −1, which is not a valid hoof index.
    /// </summary>
    int NextHoof(int H)
    {
        switch (H)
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
    /// Resets every hoof's speed to 2 on each call. When hoof 0 reaches 0.74, hooves 1 and 2 step
    /// and the schedule points at 1, then 0. When hoof 1 reaches 0.74, hooves 0 and 3 step.
    /// </summary>
    void Trot()
    {
        Hooves[0].Speed = 2;
        Hooves[1].Speed = 2;
        Hooves[2].Speed = 2;
        Hooves[3].Speed = 2;

        if (Hooves[0].lerp >= 0.74f)
        {
            Hooves[1].SetNewPosition();
            Hooves[2].SetNewPosition();
            currentHoof = 1;
            nextHoof = 0;
            // The lerp != 1 check keeps a hoof already at 1 from hopping. The flag limits each
            // side to one hop until that hoof's lerp is 1 again.
            if (!hop0 && Hooves[0].lerp != 1)
            {
                rig.AddForce(Vector3.up * hop, ForceMode.Impulse);
                hop0 = true;
            }
        }

        if (Hooves[1].lerp >= 0.74f)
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
    }

    public void AnimationHop()
    {
        rig.AddForce(Vector3.up * hop, ForceMode.Impulse);
    }

    /// <summary>
    /// id indexes Hooves directly, so it must be between 0 and Count − 1.
    /// </summary>
    public void OnAnimLeg(int id)
    {
        Hooves[id].SetNewPosition(true);
    }

    public void OffAnimLeg(int id)
    {
        Hooves[id].SetNewPosition(false);
    }

    /// <summary>
    /// When all hooves rest, the one with the largest goalDistance steps if it exceeds
    /// BackLegStepDistance. Otherwise, once the current hoof is halfway, the scheduled next hoof
    /// steps if it is far enough, or else the farthest hoof steps and the current one speeds up to
    /// 4.
    /// </summary>
    void Walk()
    {
        bool all = true;

        foreach (NewLegTest leg in Hooves)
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
            float maxDistance = Hooves[ID].goalDistance;

            for (int i = 1; i < Hooves.Count; i++)
            {
                if (Hooves[i].goalDistance > maxDistance)
                {
                    ID = i;
                    maxDistance = Hooves[ID].goalDistance;
                }
            }

            if (Hooves[ID].goalDistance > BackLegStepDistance)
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
            float maxDistance = Hooves[ID].goalDistance;

            for (int i = 1; i < Hooves.Count; i++)
            {
                if (Hooves[i].goalDistance > maxDistance)
                {
                    ID = i;
                    maxDistance = Hooves[ID].goalDistance;
                }
            }

            if (Hooves[currentHoof].lerp >= 0.5f && Hooves[nextHoof].goalDistance > BackLegStepDistance)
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
                // Before halfway, the current hoof speeds up only if some hoof lags beyond 1.5 ×
                // the threshold, which is 0.99 with the default 0.66.
                if (maxDistance > BackLegStepDistance * 1.5f)
                {
                    Hooves[currentHoof].Speed = 4;
                }
            }
        }
    }

    /// <summary>
    /// The ray reaches height × add below the body's origin, which is 2.45 units by default.
    /// </summary>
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
