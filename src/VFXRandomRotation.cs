/*
 * Each time it is enabled, gives the object a fresh random local rotation on each axis flagged in
 * rotation (x, y, z).
 */
using UnityEngine;

public class VFXRandomRotation : MonoBehaviour
{
  /// <summary>
  /// By default only the y angle is randomised.
  /// </summary>
  public bool[] rotation = new bool[3] { false, true, false };

  void OnEnable()
  {
    Vector3 orig = transform.localEulerAngles;

    if (rotation[0])
    {
      orig.x = Random.Range(0.0f, 360f);
    }
    if (rotation[1])
    {
      orig.y = Random.Range(0.0f, 360f);
    }
    if (rotation[2])
    {
      orig.z = Random.Range(0.0f, 360f);
    }

    transform.localEulerAngles = orig;
  }
}
