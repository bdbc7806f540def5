/*
 * Each frame checks whether any Player-tagged object is visible and reports to the root Enemy.
 * While a target is visible it calls Reaction(true, player.inBox) every frame; after sight is lost
 * it calls Reaction(false, false) once per 1.5 seconds. Visibility needs a line-of-sight ray that
 * hits the target itself within ViewDistance, with the target inside the view cone or closer than
 * 4.1 units.
 */
using UnityEngine;

public class FieldOfVision : MonoBehaviour
{
    [SerializeField, Range(0f, 360f)]
    private float ViewAngle = 90;
    [SerializeField]
    private float ViewDistance = 15;

    private GameObject[] Targets;
    private PlayerControl player;
    private Enemy enemy;

    bool inView;
    public bool IsView { get { return inView; } }

    float lostTimer;

    void Start()
    {
        player = FindAnyObjectByType<PlayerControl>();
        // Targets are gathered once at Start; Player-tagged objects created later are never
        // checked.
        Targets = GameObject.FindGameObjectsWithTag("Player");
        enemy = transform.root.GetComponent<Enemy>();
    }

    void Update()
    {
        inView = IsInView();

        if (inView == false)
        {
            // The first lost report comes 1.5 s after sight is lost, then about every 1.5 s, since
            // the timer restarts.
            if(lostTimer >= 1.5f)
            {
                lostTimer = 0;
                enemy.Reaction(false, false);
            }
            lostTimer += Time.deltaTime;
        }
        else
        {
            lostTimer = 0;

            enemy.Reaction(true, player.inBox);
        }
    }

    bool IsInView()
    {
        int layerMask = LayerMask.GetMask("Default", "TransparentFX", "Player", "Water", "UI", "Bush");

        foreach (GameObject Target in Targets)
        {
            Vector3 dirToTarget = Target.transform.position - transform.position;
            float indirect = Vector3.Angle(transform.forward, dirToTarget);

            // The ray stops at the first hit on these layers, so anything in between, Bush
            // included, hides the target.
            if (Physics.Raycast(transform.position, dirToTarget, out RaycastHit hit, ViewDistance, layerMask))
            {
                float viewDistace = Vector3.Distance(transform.position, Target.transform.position);
                
                // Within 4.1 units the angle is ignored; otherwise the target must lie within half
                // of ViewAngle from forward, which is 45 degrees with the default 90.
                if (viewDistace < 4.1f || indirect < ViewAngle / 2f)
                {
                    if (hit.transform == Target.transform)
                    {
                        // A crouching player at 70% of ViewDistance or farther is unseen; with 15
                        // that means from 10.5 units on. This returns at once without testing
                        // later targets.
                        if (player.isCrouch && viewDistace >= ViewDistance * 0.7f) return false;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private void OnDrawGizmos()
    {
        // Gizmo lines mark the two cone edges at plus and minus half of ViewAngle, each
        // ViewDistance long.
        Vector3 RForwardDirection = transform.position + Quaternion.Euler(new Vector3(0, ViewAngle / 2, 0)) * (transform.forward * ViewDistance);
        Vector3 LForwardDirection = transform.position + Quaternion.Euler(-new Vector3(0, ViewAngle / 2, 0)) * (transform.forward * ViewDistance);

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, RForwardDirection);
        Gizmos.DrawLine(transform.position, LForwardDirection);
    }
}
