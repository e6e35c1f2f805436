/*
 * Serializable camera zoom scale, limited to 0.1 to 2 in the inspector, and maximum pan distance.
 */
using UnityEngine;
using System;

[Serializable]
public class CameraConfig
{
    [Range(0.1f, 2.0f)]
    public float cameraZoomScale = 1.0f;
    public float maxPanDistance = 2.5f;
}
