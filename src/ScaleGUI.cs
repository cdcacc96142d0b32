using UnityEngine;

/// <summary>
/// Scale GUITexture with respect to screen size.
/// </summary>
[ExecuteInEditMode]
public class ScaleGUI : BaseMonoBehaviour
{
    /// <summary>
    /// Abosulte position use with GUITexture.
    /// </summary>
    public Rect pixelInset;

    /// <summary>
    /// Font size, use with GUIText.
    /// </summary>
    public int fontSize;

    /// <summary>
    /// Offset position using for GUIText.
    /// </summary>
    public Vector2 pixelOffset;

    /// <summary>
    /// true - Scale always match device aspect ratio.
    /// </summary>
    public bool fixAspectRatio;

    /// <summary>
    /// Init, scale GUI every time wake up.
    /// </summary>
    private void Awake()
    {
        // Scaling runs only on Awake, also in the editor. Screen size changes after that are not
        // picked up.
        Scale();
    }

    /// <summary>
    /// Scale components attach to this object.
    /// </summary>
    private void Scale()
    {
        // scale GUITexture
        if (guiTexture)
        {
            // The inspector rect stays unscaled and only the result goes to the component, so
            // repeated Awake calls do not compound the scaling.
            if (fixAspectRatio == true)
            {
                guiTexture.pixelInset = ScreenUtils.ScaleGUIWithFixAspectRatio(pixelInset);
            }
            else
            {
                guiTexture.pixelInset = ScreenUtils.ScaleGUI(pixelInset);
            }            
        }

        // scale GUIText
        if (guiText)
        {
            // The base offset and size are written first so that scaling always starts from the
            // inspector values.
            guiText.pixelOffset = pixelOffset;
            guiText.fontSize = fontSize;
            if(fixAspectRatio == true)
            {
                ScreenUtils.ScaleGUITextWithAspectRatio(guiText);
            }
            else
            {
                ScreenUtils.ScaleGUIText(guiText);
            }
        }
    }
}
