/*
 * On a left click, pushes the clicked rigidbody along world forward; each physics step it also
 * lifts this object's rigidbody at every pose point, with an upward force that grows as the point
 * nears the surface below it.
 */
using UnityEngine;

public class AngleTest : MonoBehaviour {
    [SerializeField] Camera cam;
    [SerializeField] private float force = 800f;
    [SerializeField] private float UpForce = 150f;
    [SerializeField] Transform[] poses;

    Rigidbody rig;
    void Start() {
        rig = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update() {
        if (cam != null && Input.GetMouseButtonDown(0)) {
            if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit)) {
                if (hit.collider.TryGetComponent(out Rigidbody touch)) {
                    touch.AddForce(Vector3.forward * force);
                }
            }
        }
    }

    private void FixedUpdate() {
        foreach (Transform pose in poses) {
            Hover(pose.position);
        }
    }

    void Hover(Vector3 pos) {
        if (Physics.Raycast(pos, Vector3.down, out RaycastHit hit)) {
            // Inverse of the gap to the ground: a pose 2 units above the hit gives 0.5, so with
            // UpForce 150 that point is pushed up with 75.
            float proportionalHeight = Mathf.Abs(1f/Vector3.Distance(hit.point, pos));
            rig.AddForceAtPosition(Vector3.up * UpForce * proportionalHeight, pos, ForceMode.Force);
        }
    }
}
