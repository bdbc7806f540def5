/*
 * Catches Candy-tagged colliders that enter this trigger and neutralizes the root object. It then
 * parks the candy at the mouth's origin as a frozen, trail-less child until CandyEnd removes it.
 */
using UnityEngine;

public class EnemyMouth : MonoBehaviour
{
    /// <summary>
    /// True while a candy is parked here; CandyEnd clears it.
    /// </summary>
    bool HaveCandy;

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Candy")
        {
            // A test component on the root takes priority; otherwise the root must carry an Enemy.
            if(transform.root.TryGetComponent<test>(out test e))
            {
                e.Neutralize();
            }
            else
            {
                transform.root.GetComponent<Enemy>().Neutralize();
            }

            // A second candy that arrives while one is held is destroyed; Destroy is deferred to
            // the end of the frame, so the steps below still run on it.
            if (HaveCandy)
            {
                Destroy(other.gameObject);
            }
            HaveCandy = true;

            other.GetComponent<Rigidbody>().isKinematic = true;
            other.GetComponent<TrailRenderer>().emitting = false;
            other.enabled = false;
            other.transform.parent = transform;
            other.transform.localPosition = Vector3.zero;
            other.transform.localRotation = Quaternion.Euler(Vector3.zero);
        }
    }

    public void CandyEnd()
    {
        // Assumes the parked candy is child 0.
        Destroy(transform.GetChild(0).gameObject);

        HaveCandy = false;
    }
}
