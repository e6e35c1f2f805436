/*
 * Opens a fixed credits web page through the platform's default URL handler whenever ShowCredits
 * is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICredits : MonoBehaviour
{

    public void ShowCredits() {
        Application.OpenURL("https://game.example/credits");
    }

} // UICredits
