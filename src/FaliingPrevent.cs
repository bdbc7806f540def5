/*
 * Trigger volume that moves anything staying inside it onto ground found by a downward ray cast
 * from 200 units above the object. If the ray finds nothing, the object goes to the first child's
 * position; either way a fall voice line plays.
 */
using UnityEngine;

public class FaliingPrevent : MonoBehaviour
{
    Vector3 ReturnPoint;

    SoundsCtrl Sounds;
    // Start is called before the first frame update
    void Start()
    {
        // The return point is read once, so the first child must exist at start.
        ReturnPoint = transform.GetChild(0).position;
        Sounds = FindAnyObjectByType<SoundsCtrl>();
    }

    void OnTriggerStay(Collider other)
    {
        int layerMask = LayerMask.GetMask("Default", "TransparentFX", "Water", "UI");

        if (Physics.Raycast(other.transform.position + Vector3.up * 200, Vector3.down, out RaycastHit hit, Mathf.Infinity, layerMask))
        {
            // The object is placed 5 units above the hit so it settles onto the surface from
            // above.
            other.transform.position = hit.point + Vector3.up * 5;
        }
        else
        {
            other.transform.position = ReturnPoint;
        }
        // Runs on every physics step that an object stays inside.
        Sounds.FallenSay();
    }
}
