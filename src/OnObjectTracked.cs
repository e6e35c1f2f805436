/*
 * Tracking callback carrying source time, category, image width and height, an image centre with
 * three direction vectors, and a newlyFound flag.
 */
using UnityEngine;

public delegate void OnObjectTracked(ulong sourceTime, string categoryName, uint categoryImageWidth, uint categoryImageHeight, Vector3 centreOfImage, Vector3 rightAlongImage, Vector3 downAlongImage, Vector3 intoImage, bool newlyFound);
