/*
 * Scales the full-screen resolution against the display resolution captured when the class is
 * first used, and can save the chosen scale in PlayerPrefs.
 */
using UnityEngine;

public sealed class GraphicsUtil
{
    #region Statics (Public)
    public static float ScreenScale
    {
        get
        {
            return screenScale;
        }
        set
        {
            // Clamped to 0.1–1, so a 1920x1080 display at scale 0.5 becomes 960x540; the int casts
            // truncate fractional pixels.
            screenScale = Mathf.Clamp(value, 0.1F, 1F);
            int width = (int)(resolution.width * screenScale);
            int height = (int)(resolution.height * screenScale);
            Screen.SetResolution(width, height, true);
        }
    }
    #endregion
    #region Statics (Public)
    public static void SetSavedScreenScale(float scale)
    {
        ScreenScale = scale;
        // Saves the clamped value, not the raw argument.
        PlayerPrefs.SetFloat("screenScale", screenScale);
    }
    #endregion
    #region Statics
    static float screenScale = 1f;
    static readonly Resolution resolution = Screen.currentResolution;
    #endregion
}
