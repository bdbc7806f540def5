/*
 * A candy that switches gravity on 0.3 seconds after Start or at its first collision, plays a hit
 * sound on that first collision, and alerts enemies within NoiseRange. After 120 seconds it
 * destroys itself unless kinematic. Indoor-tagged triggers keep the indoor flag that is passed to
 * enemies who hear it, and entering a Cam trigger alerts that enemy and flings the candy away.
 */
using UnityEngine;

public class Candy : MonoBehaviour {
    float NoiseRange = 15;
    SoundsCtrl Sounds;
    AudioSource audioSource;
    Rigidbody rig;

    bool FirstHit, indoor;

    void Start() {
        audioSource = GetComponentInChildren<AudioSource>();
        Sounds = FindAnyObjectByType<SoundsCtrl>();
        rig = GetComponent<Rigidbody>();
        Invoke("EnableGravity", 0.3f);
        Invoke("WillDestroy", 120);
    }

    void WillDestroy() {
        if (!rig.isKinematic) {
            Destroy(gameObject);
        }
    }

    void EnableGravity() {
        rig.useGravity = true;
    }

    private void OnTriggerEnter(Collider other) {
        if (other.tag == "Cam") {
            other.transform.root.GetComponent<Enemy>().HearSomething(transform.position, false, false, false);
            // Points from the trigger's origin through the candy, scaled by 30 and the gap, so a
            // candy 0.5 units off leaves at 15.
            Vector3 Dir = transform.position - other.transform.position;
            rig.linearVelocity = Dir * 30f;
        }
        else if(other.tag == "Indoor") {
            indoor = true;
        }
    }

    /// <summary>
    /// Re-setting here keeps indoor true when the candy leaves one of two overlapping Indoor
    /// volumes.
    /// </summary>
    private void OnTriggerStay(Collider other) {
        if (other.tag == "Indoor") {
            indoor = true;
        }
    }

    private void OnTriggerExit(Collider other) {
        if (other.tag == "Indoor") {
            indoor = false;
        }
    }

    void OnCollisionEnter(Collision collision) {
        if (!FirstHit) {
            Sounds.CandyHit(audioSource);
            rig.useGravity = true;
            FirstHit = true;
            Collider[] cols = Physics.OverlapSphere(transform.position, NoiseRange);
            // Only the first enemy found gets false as the third argument; every later one gets
            // true.
            bool First = true;
            foreach (Collider col in cols) {
                if (col.tag == "Enemy") {
                    if (First) {
                        col.GetComponent<Enemy>().HearSomething(transform.position, false, false, indoor);
                        First = false;
                    } else {
                        col.GetComponent<Enemy>().HearSomething(transform.position, false, true, indoor);
                    }
                }
            }
        }
    }
}
