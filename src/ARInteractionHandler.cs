using UnityEngine;

/// <summary>
/// Receives the per-frame update and the taps and swipes on the models of one tracked AR image.
/// Swipe magnitudes are the swipe length as a fraction of the screen width.
/// </summary>
public interface ARInteractionHandler
{
    void Update();
    void OnTap(GameObject tapped);
    void OnSwipeUp(GameObject swiped, float swipeMagnitude);
    void OnSwipeDown(GameObject swiped, float swipeMagnitude);
    void OnSwipeLeft(GameObject swiped, float swipeMagnitude);
    void OnSwipeRight(GameObject swiped, float swipeMagnitude);
}
