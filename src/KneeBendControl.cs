using UnityEngine;
using UnityEngine.Animations.Rigging;

public class KneeBendControl : MonoBehaviour
{

    [SerializeField] private TwoBoneIKConstraint Shoulder, Ankle;
    public Transform KneeBone;
    private Transform ShoulderBone;
    public bool lock01;


    // Start is called before the first frame update
    void Start()
    {
        ShoulderBone = KneeBone.parent;
    }

    // Update is called once per frame
    void Update()
    {
        // Aligned up axes give 1, all Shoulder. Perpendicular or opposed give 0, all Ankle. The
        // weights always sum to 1.
        float kneeBendAmt = Mathf.Clamp01(Vector3.Dot(KneeBone.up, ShoulderBone.up));
        // Pins the blend at 0.1 Shoulder, 0.9 Ankle.
        if (lock01) { kneeBendAmt = 0.1f; }
        Shoulder.weight = kneeBendAmt;
        Ankle.weight = 1 - kneeBendAmt;
    }
}
