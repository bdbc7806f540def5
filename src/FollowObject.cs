/*
 * Each physics step moves this object toward a target Transform by the fraction lerp of the
 * remaining gap, optionally keeping the offset measured once in Start and copying the target's
 * rotation.
 */
using UnityEngine;

public class FollowObject : MonoBehaviour
{
    [SerializeField] private Transform FollowTo;
    [SerializeField, Range(0,1)] private float lerp = 1;
    [SerializeField] private bool andRotation;

    [SerializeField] private bool keepOffset;

    Vector3 offset = Vector3.zero;
    // Start is called before the first frame update
    void Start()
    {
        if(keepOffset)
        {
        offset = transform.position - FollowTo.position;
        }
    }

    void FixedUpdate()
    {
        transform.position = Vector3.Lerp(transform.position, FollowTo.position + offset, lerp);
        if(andRotation)
        {
            transform.rotation = FollowTo.rotation;
        }
    }
}
