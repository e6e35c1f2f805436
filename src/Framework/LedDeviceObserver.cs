/*
 * Delegate shape that receives a Color32 and a fade speed.
 */
using UnityEngine;

namespace Framework
{
	public delegate void LedAction(Color32 color, float fadeSpeed);
}
