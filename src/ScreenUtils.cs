using UnityEngine;

/// <summary>
/// Scales layouts made for the design screen (640 x 960, portrait) to the real one. AspectScale is
/// the real aspect ratio over the design one: below 1 on taller screens, where sizes divided by it
/// keep the design width in view.
/// </summary>
public static class ScreenUtils
{
    private const float DesignWidth = 640f;
    private const float DesignHeight = 960f;

    private static float ScaleWidth
    {
        get { return Screen.width / DesignWidth; }
    }

    public static float ScaleHeight
    {
        get { return Screen.height / DesignHeight; }
    }

    public static float AspectScale
    {
        get { return ScaleWidth / ScaleHeight; }
    }

    /// <summary>
    /// Makes OnGUI draw in design coordinates.
    /// </summary>
    public static void SetGUIMartix()
    {
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(ScaleWidth, ScaleHeight, 1f));
    }

    /// <summary>
    /// A design-pixel rect in screen pixels, stretched on each axis.
    /// </summary>
    public static Rect ScaleGUI(Rect rect)
    {
        return new Rect(rect.x * ScaleWidth, rect.y * ScaleHeight, rect.width * ScaleWidth, rect.height * ScaleHeight);
    }

    /// <summary>
    /// A design-pixel rect in screen pixels, scaled by the width alone so its shape is kept.
    /// </summary>
    public static Rect ScaleGUIWithFixAspectRatio(Rect rect)
    {
        float scale = ScaleWidth;
        return new Rect(rect.x * scale, rect.y * scale, rect.width * scale, rect.height * scale);
    }

    public static void ScaleGUIText(GUIText text)
    {
        text.pixelOffset = new Vector2(text.pixelOffset.x * ScaleWidth, text.pixelOffset.y * ScaleHeight);
        text.fontSize = Mathf.RoundToInt(text.fontSize * ScaleHeight);
    }

    public static void ScaleGUITextWithAspectRatio(GUIText text)
    {
        float scale = ScaleWidth;
        text.pixelOffset = text.pixelOffset * scale;
        text.fontSize = Mathf.RoundToInt(text.fontSize * scale);
    }

    /// <summary>
    /// Fits a camera's normalized viewport rect into the centred area that has the design aspect
    /// ratio, bars above and below on taller screens, left and right on wider ones.
    /// </summary>
    public static Rect ScaleRect(Rect rect)
    {
        float scale = AspectScale;
        if (scale < 1f)
        {
            return new Rect(rect.x, rect.y * scale + (1f - scale) / 2f, rect.width, rect.height * scale);
        }
        return new Rect(rect.x / scale + (1f - 1f / scale) / 2f, rect.y, rect.width / scale, rect.height);
    }
}
