/*
 * Turns the game camera off while this object is enabled and back on when it is disabled.
 */
using UnityEngine;
using Framework;

public class UICameraHandler : MonoBehaviour
{
    public void OnEnable()
    {
        EnableGameCamera(false);
    }

    public void OnDisable()
    {
        EnableGameCamera(true);
    }

    public void EnableGameCamera(bool bShow)
    {
        Camera gameCamera = GameCoreClient.GameCamera.GetCamera();
        // Assigns only when the state differs; a null camera is skipped.
        if(gameCamera != null && gameCamera.enabled != bShow)
        {
            gameCamera.enabled = bShow;           
        }
    }
}
