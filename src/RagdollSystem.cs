/*
 * Knocks this body into a ragdoll for RecoveryTime seconds when an object tagged Player hits it
 * faster than HitSpeed, unless Deactivate is set. The coroutine makes the Rigidbody non-kinematic,
 * stops the Animator, tells any Enemy on the object, plays the crash sound and shakes the camera.
 * It then turns the Animator back on and tells the Enemy again. isRagdoll blocks further hits
 * until the coroutine ends.
 */
using System.Collections;
using UnityEngine;

public class RagdollSystem : MonoBehaviour
{
    public bool Deactivate;
    [SerializeField] private float HitSpeed = 10;
    [SerializeField] private float RecoveryTime = 3;

    private Rigidbody rig;
    private Animator anim;
    private SoundsCtrl Sounds;
    private CameraPivotCtrl CameraCtrl;
    private bool isRagdoll = false;

    void Start()
    {
        rig = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
        Sounds = FindAnyObjectByType<SoundsCtrl>();
        CameraCtrl = FindAnyObjectByType<CameraPivotCtrl>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!Deactivate && !isRagdoll && collision.gameObject.tag == "Player" && collision.relativeVelocity.magnitude > HitSpeed)
        {
            StartCoroutine(Ragdoll());
        }
    }

    private IEnumerator Ragdoll()
    {
        isRagdoll = true;
        rig.isKinematic = false;
        anim.enabled = false;
        if (TryGetComponent(out Enemy enemy))
        {
            enemy.RagdollStart();
        }
        Sounds.Crash();
        CameraCtrl.StartShaking(true);
        yield return new WaitForSeconds(RecoveryTime);
        anim.enabled = true;
        if (enemy != null)
        {
            enemy.RagdollEnd();
        }
        isRagdoll = false;
    }
}
