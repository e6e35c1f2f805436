using UnityEngine;

/// <summary>
/// This script rotates the gameobject this script is applied to by speeds that are
/// x,y,z degree's per second, on each tick. This script just allows the object to
/// automatically rotate, with the rate based on the object's rotation;
/// </summary>

public class ObjectRotator : MonoBehaviour
{
    public Vector3 m_AxisSpeeds;
    public Space m_Space = Space.Self;

    void Update()
    {
        // No rotation happens while paused, because deltaTime keeps advancing.
        if (GameCoreClient.IsGamePaused()) return;
        // Speeds are degrees per second, so scaling by deltaTime keeps the spin independent of
        // framerate.
        transform.Rotate(m_AxisSpeeds * Time.deltaTime, m_Space);
    }
}
