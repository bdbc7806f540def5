/*
 * Holds a rigidbody up with four corner forces while standing, and switches between sitting and
 * standing through an inspector toggle or Neutralize. Sitting sets the Animator's "Sitting" bool,
 * sets HoovesManager.FollowAnimation and RagdollSystem.Deactivate, and stops the hover forces.
 * Standing reverses these and eases mass from 4 back to 2.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class test : MonoBehaviour
{
    [SerializeField] private bool toggle;
    [SerializeField] private DampedTransform RumpDamp;

    Vector3 BackRightOffset = new Vector3(+0.47f, 0.0f, -0.6f);
    Vector3 BackLeftOffset = new Vector3(-0.47f, 0.0f, -0.6f);
    Vector3 FrontLeftOffset = new Vector3(-0.47f, 0.0f, 0.6f);
    Vector3 FrontRightOffset = new Vector3(+0.47f, 0.0f, 0.6f);

    float UpForce = 85;

    HoovesManager HoovesManager;
    Rigidbody rig;

    bool isSitting;
    void Start()
    {
        rig = GetComponent<Rigidbody>();
        HoovesManager = GetComponent<HoovesManager>();
    }

    void Update()
    {
        if(toggle)
        {
            // Cleared at once so one inspector click flips the state exactly once.
            toggle = false;
            if (isSitting)
                StandUp();
            else
                SitDown();
        }
    }

    public void Neutralize()
    {
        SitDown();
    }

    void SitDown()
    {
        GetComponent<Animator>().SetBool("Sitting", true);
        isSitting = true;
        HoovesManager.FollowAnimation = true;
        GetComponent<RagdollSystem>().Deactivate = true;
    }

    void StandUp()
    {
        GetComponent<Animator>().SetBool("Sitting", false);
        isSitting = false;
        HoovesManager.FollowAnimation = false;
        GetComponent<RagdollSystem>().Deactivate = false;
        StartCoroutine(RisingUp());
    }

    System.Collections.IEnumerator RisingUp()
    {
        rig.mass = 4;
        // Mass drops by the elapsed time each frame, so going from 4 to 2 takes about two seconds.
        while(rig.mass > 2)
        {
            rig.mass -= Time.deltaTime;
            yield return null;
        }
        rig.mass = 2;
    }
    void FixedUpdate()
    {
        if(!isSitting)
        {
            // Index order matches offset order, so HoovesManager.Hooves 0..3 pair with back right,
            // back left, front left and front right.
            Hover(0, BackRightOffset);
            Hover(1, BackLeftOffset);
            Hover(2, FrontLeftOffset);
            Hover(3, FrontRightOffset);
        }
    }

    void Hover(int id, Vector3 vec)
    {
        Vector3 vecPos = transform.TransformPoint(vec);
        if (Physics.Raycast(vecPos, Vector3.down, out RaycastHit RayHitinfo)) {
            // Force grows as the corner nears the ground: at 0.5 units proportionalHeight is 2,
            // giving a push of 170, or 85 when that hoof cannot reach ground.
            float proportionalHeight = Mathf.Abs(1.0f / Vector3.Distance(RayHitinfo.point, vecPos));
            if(HoovesManager.Hooves[id].CanReachGround)
            {
                rig.AddForceAtPosition(Vector3.up * UpForce * proportionalHeight, vecPos, ForceMode.Force);
            }   
            else
            {
                rig.AddForceAtPosition(Vector3.up * UpForce * proportionalHeight * 0.5f, vecPos, ForceMode.Force);
            }    
        }
    }
}
