/*
 * A UI arrow that fades in and turns about its z axis to show where Target lies from the player,
 * relative to the camera's flattened facing. Alarm tints it orange and calls ToDestroy after 3
 * seconds, which halts the fade-in and fades alpha out before destroying the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DirectionIndicator : MonoBehaviour {
    public Transform Target;
    Transform Player;
    Transform Cam;
    CanvasGroup group;
    bool toDestroy;

    void Awake() {
        Player = FindAnyObjectByType<PlayerControl>().transform;
        Cam = Camera.main.transform;
        group = GetComponent<CanvasGroup>();
    }

    public void ToDestroy() {
        StartCoroutine(DelayToDestroy());
        toDestroy = true;
    }

    public void Alarm(bool immediately = false) {
        if (immediately) {
            group.alpha = 0.5f;
        }
        transform.GetComponentInChildren<Image>().color = new Color(1, .5f, 0);
        Invoke("ToDestroy", 3);
    }

    IEnumerator DelayToDestroy() {
        while (group.alpha > 0) {
            group.alpha -= Time.deltaTime;
            yield return null;
        }
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update() {
        if (!toDestroy) {
            group.alpha += Time.deltaTime;
        }
        if (Target != null) {
            Vector3 target = Target.position;
            target.y = Player.position.y;
            Vector3 targetDir = (target - Player.position).normalized;
            Vector3 Forward = Cam.forward;
            Forward.y = 0f;

            // Both vectors are flattened, so only yaw counts: a target straight to the right gives
            // -90, turning an arrow drawn pointing up clockwise to point right.
            float angle = Vector3.SignedAngle(targetDir, Forward, Vector3.up);

            transform.localEulerAngles = new Vector3(0, 0, angle);
        }
    }
}
