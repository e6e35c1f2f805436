/*
 * Hides this object, then calls UIFlourishPopup.ShowNextFlourish.
 */
using Framework;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIFanfareSwitchOff : MonoBehaviour
{
	private void Start()
	{
	}

	public void SwitchOff()
	{
		base.gameObject.SetActive(value: false);
		UIFlourishPopup.ShowNextFlourish();
	}
}
