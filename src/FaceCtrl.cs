/*
 * Selects face and mouth cells from texture atlases by shifting each material's main texture
 * offset, and adds random blinking. Update advances one shared timer: a blink starts every 3 to 6
 * seconds and lasts CloseTime, showing the closed-eye cell on the face material only. ChangeFace
 * sets the expression and, by default, forces a fresh blink. Whenever no blink is shown,
 * SwitchFace maps the expression to atlas offsets.
 */
using UnityEngine;

public class FaceCtrl : MonoBehaviour
{
    /// <summary>
    /// Width of one atlas column; Yoffset is the height of one row, with rows counted downward.
    /// </summary>
    [SerializeField]
    private float Xoffset = 0.3f;

    [SerializeField]
    private float Yoffset = 0.335f;

    [SerializeField]
    private Material FaceMat;
    [SerializeField]
    private Material MouthMat;

    /// <summary>
    /// Seconds until the next blink; it is not serialized, starts at 3 and is re-rolled after each
    /// blink.
    /// </summary>
    private float BlinkTime = 3f;
    [SerializeField]
    private float CloseTime = 0.2f;

    /// <summary>
    /// The same timer measures either the open interval or the closed blink, depending on blink.
    /// </summary>
    float time;
    bool blink;

    public enum Expression{
        Calm, 
        Alarm, 
        Smug, 
        Satisfied, 
        Dizzy, 
        Sus, 
        CryBaby
    }
    Expression expression;

    void Start()
    {
        // Both materials start on the Calm cell at (0, 0).
        FaceMat.mainTextureOffset    = Vector2.zero;
        MouthMat.mainTextureOffset = Vector2.zero;
    }

    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;

        // A blink ends once it has lasted longer than CloseTime (0.2 s), and the timer restarts
        // for the open interval.
        if(blink && time > CloseTime)
        {
            time = 0;
            blink = false;
        }
        if (time >= BlinkTime)
        {
            time = 0;
            blink = true;
            BlinkTime = Random.Range(3f, 6f);
        }

        // The closed-eye cell is (0, -Yoffset), and only the face changes, so the mouth keeps its
        // last offset. Satisfied, Dizzy and CryBaby never show the blink cell.
        if (blink && expression != Expression.Satisfied && expression != Expression.Dizzy && expression != Expression.CryBaby) FaceMat.mainTextureOffset = Vector2.down * Yoffset;
        else SwitchFace();
    }

    //표정 체인지
    public void ChangeFace(Expression expression, bool resetBlink = true)
    {
        this.expression = expression;
        // With resetBlink the blink begins at once and lasts CloseTime.
        if (resetBlink)
        {
            blink = true;
            time = 0;
        }
    }

    //표정 전환
    void SwitchFace()
    {
        // Each expression is a column/row cell: the column times Xoffset to the right, the row
        // times Yoffset downward. Sus, for example, is column 1, row 2, which gives (0.3, -0.67)
        // with the defaults.
        switch (expression)
        {
            case Expression.Calm:
                FaceMat.mainTextureOffset = Vector2.zero;
                MouthMat.mainTextureOffset = Vector2.zero;
                break;
            case Expression.Alarm:
                FaceMat.mainTextureOffset = Vector2.right * Xoffset;
                MouthMat.mainTextureOffset = Vector2.right * Xoffset;
                break;
            case Expression.Smug:
                FaceMat.mainTextureOffset = Vector2.right * Xoffset * 2;
                MouthMat.mainTextureOffset = Vector2.right * Xoffset * 2;
                break;
            case Expression.Satisfied:
                FaceMat.mainTextureOffset = Vector2.right * Xoffset * 2 + Vector2.down * Yoffset ;
                MouthMat.mainTextureOffset = Vector2.right * Xoffset * 2 + Vector2.down * Yoffset;
                break;
            case Expression.Dizzy:
                FaceMat.mainTextureOffset = Vector2.down * Yoffset * 2;
                MouthMat.mainTextureOffset = Vector2.down * Yoffset * 2;
                break;
            case Expression.Sus:
                FaceMat.mainTextureOffset = Vector2.right * Xoffset + Vector2.down * Yoffset * 2;
                MouthMat.mainTextureOffset = Vector2.right * Xoffset + Vector2.down * Yoffset * 2;
                break;
            case Expression.CryBaby:
                FaceMat.mainTextureOffset = Vector2.right * Xoffset + Vector2.down * Yoffset ;
                MouthMat.mainTextureOffset = Vector2.right * Xoffset + Vector2.down * Yoffset;
                break;
        }
    }
}
