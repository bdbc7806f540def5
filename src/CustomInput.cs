/*
 * Lets the analog Candy and Aim axes act as buttons, so triggers answer the same down, held and up
 * queries as the mapped buttons. Update advances a small state machine per axis each frame; each
 * query returns true when that state or Unity's button input says so, and false for any other
 * name. Instance is set in Awake, so the last instance to awake wins.
 */
using UnityEngine;

public class CustomInput : MonoBehaviour
{
    public static CustomInput Instance { get; private set; }
    bool RTDown, RTUp;
    [SerializeField] bool RTHold;
    /// <summary>
    /// Marks the axis as seen pressed, so the next pressed frame turns into a hold instead of
    /// another down.
    /// </summary>
    bool RTNextFrame;
    bool LTDown, LTUp;
    bool LTHold;
    bool LTNextFrame;

    private void Awake() {
        Instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        RtTrigger();
        LtTrigger();
    }

    /// <summary>
    /// The hold flag turns on only from the second pressed frame, so the first frame relies on
    /// Input.GetButton.
    /// </summary>
    public bool GetButton(string buttonName) {
        switch (buttonName) {
            case "Candy":
                if (RTHold) {
                    return true;
                } else {
                    return Input.GetButton("Candy");
                }
            case "Aim":
                if (LTHold) {
                    return true;
                } else {
                    return Input.GetButton("Aim");
                }
            default:
                return false;
        }
    }

    public bool GetButtonDown(string buttonName) {
        switch (buttonName) {
            case "Candy":
                if (RTDown) {
                    return true;
                } else {
                    return Input.GetButtonDown("Candy");
                }
            case "Aim":
                if (LTDown) {
                    return true;
                } else {
                    return Input.GetButtonDown("Aim");
                }
            default:
                return false;
        }
    }

    public bool GetButtonUp(string buttonName) {
        switch (buttonName) {
            case "Candy":
                if (RTUp) {
                    return true;
                } else {
                    return Input.GetButtonUp("Candy");
                }
            case "Aim":
                if (LTUp) {
                    return true;
                } else {
                    return Input.GetButtonUp("Aim");
                }
            default:
                return false;
        }
    }

    // ================ Trigger Calcs ================

    void RtTrigger() {
        // Threshold 0.3. Pressed three frames then released: frame 1 sets Down; frame 2 clears
        // Down and sets Hold; frame 3 changes nothing; the release frame sets Up and clears Hold
        // and NextFrame; the next released frame clears Up.
        if (Input.GetAxis("Candy") >= .3f) {
            if (RTNextFrame) {
                RTDown = false;
                RTHold = true;
                return;
            } else {
                RTDown = true;
                RTUp = false;
                RTNextFrame = true;
            }
        }
        else {
            if (RTHold) {
                RTUp = true;
                RTHold = false;
                RTNextFrame = false;
            } else if (RTUp) {
                RTUp = false;
            }else if (RTNextFrame) {
                RTDown = false;
                RTUp = true;
                RTNextFrame = false;
            }
        }
    }

    /// <summary>
    /// Same state machine as RtTrigger, run on the Aim axis and the LT flags.
    /// </summary>
    void LtTrigger() {
        if (Input.GetAxis("Aim") >= .3f) {
            if (LTNextFrame) {
                LTDown = false;
                LTHold = true;
                return;
            } else {
                LTDown = true;
                LTUp = false;
                LTNextFrame = true;
            }
        }
        else {
            if (LTHold) {
                LTUp = true;
                LTHold = false;
                LTNextFrame = false;
            } else if (LTUp) {
                LTUp = false;
            }else if (LTNextFrame) {
                LTDown = false;
                LTUp = true;
                LTNextFrame = false;
            }
        }
    }
}
