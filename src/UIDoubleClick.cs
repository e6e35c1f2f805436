/*
 * Raises DoubleClickCallback when two pointer presses on this object come closer together than
 * clickThreshold seconds of game time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class UIDoubleClick : MonoBehaviour, IPointerDownHandler 
{
	public event Action<GameObject> DoubleClickCallback;
	private float lastclickTime = 0.0f;
	public float clickThreshold = 0.3f;

	public void OnEnable()
	{
		lastclickTime = 0.0f;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		float time = Time.time;

		if( (time - lastclickTime) < clickThreshold ) 
		{
			// Resetting to 0 means a third quick press starts a new pair, e.g. presses at 1.0, 1.2
			// and 1.35 give one double click.
			time = 0;
			if( DoubleClickCallback != null )
			{
				DoubleClickCallback(this.gameObject);
			}
		}
		
		lastclickTime = time;
	}  
}
