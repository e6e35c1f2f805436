/*
 * On each enable, activates every non-null object in m_ObjectToEnable; Start and Update do
 * nothing.
 */
using Framework;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIEnableObject : MonoBehaviour
{
	public GameObject[] m_ObjectToEnable;

	private void OnEnable()
	{
		if (m_ObjectToEnable.Length > 0)
		{
			for (int i = 0; i < m_ObjectToEnable.Length; i++)
			{
				if (m_ObjectToEnable[i] != null)
				{
					m_ObjectToEnable[i].SetActive(true);
				}
			}
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
	}
}
