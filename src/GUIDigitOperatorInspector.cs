/*
 * Reads the colour of this object's UIWidget and writes it into reported, both as 0–1 floats and
 * as 0–255 integers, for viewing in the inspector.
 */
using UnityEngine;

public class GUIDigitOperatorInspector : MonoBehaviour
{
    public enum OnUI
    {
        Colour,
    }
    public OnUI ui;
    public bool div = true;
    [HideInInspector]
    public string reported;

    private Color mColour;

    public void Execute()
    {
        if ( ui == OnUI.Colour )
        {
            mColour = this.gameObject.GetComponent<UIWidget>().color;
        }

        if ( div )
        {
            // Each channel is scaled by 255 and rounded up; for example, r 0.5 gives 127.5, which
            // is reported as 128.
            reported = string.Format( "r:{0} , g:{1} , b:{2} , a:{3} \nInteger : r:{4} , g:{5} , b:{6} , a:{7}", mColour.r, mColour.g, mColour.b, mColour.a, Mathf.CeilToInt( mColour.r * 255f ), Mathf.CeilToInt( mColour.g * 255f ), Mathf.CeilToInt( mColour.b * 255f ), Mathf.CeilToInt( mColour.a * 255f ) );
        }
    }
}
