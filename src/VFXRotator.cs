/*
 * Spins the object at m_AxisSpeeds degrees per second, both in play mode and in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VFXRotator : MonoBehaviour
{
  public Vector3 m_AxisSpeeds;
  public Space   m_Space = Space.Self;

  //---------------------------------------------------------------------------
  public void Update()
  {
    if (Application.isPlaying)
    {
      // While the game is paused the rotation holds still.
      if (!GameCoreClient.IsGamePaused())
        transform.Rotate(m_AxisSpeeds * Time.deltaTime, m_Space);
    }
    else
    {
      transform.Rotate(m_AxisSpeeds * Time.fixedDeltaTime, m_Space);
    }
  }

  //---------------------------------------------------
  void OnDrawGizmos()
  {
    // Drawing gizmos advances the rotation, so it also animates in the scene view.
    Update();
  }
}
