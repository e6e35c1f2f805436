/*
 * Sizes a list's layout element to show at most three prefab-height rows. On the frame after each
 * enable, it scrolls the content so the selected toggle stays in view. OnEnable sets the height
 * and raises a flag that Update consumes once.
 */
using Framework;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIFECharacterSelectListResize : MonoBehaviour
{
	public Transform m_Content;

	public GameObject m_Prefab;

	private float m_PrefabHeight;

	private int m_ActiveChildren;

	private int m_SelectedChild;

	private RectTransform m_ContentRectTransform;

	private LayoutElement m_LayoutElement;

	private bool m_RecalcContent;

	private void Awake()
	{
		m_LayoutElement = GetComponent<LayoutElement>();
		if (m_Prefab != null)
		{
			m_PrefabHeight = m_Prefab.gameObject.GetComponent<LayoutElement>().minHeight;
		}
		if (m_Content != null)
		{
			m_ContentRectTransform = m_Content.GetComponent<RectTransform>();
		}
	}

	private void OnEnable()
	{
		if (m_Content != null)
		{
			m_ActiveChildren = CountActiveChildren(m_Content);
		}
		if (m_ActiveChildren > 3)
		{
			m_ActiveChildren = 3;
		}
		// The height is rows times row height: 5 active children cap at 3, so with 40-unit rows it
		// is 120.
		m_LayoutElement.minHeight = m_PrefabHeight * (float)m_ActiveChildren;
		m_RecalcContent = true;
	}

	private void Update()
	{
		if (m_RecalcContent)
		{
			if (m_Content != null)
			{
				m_SelectedChild = FindSelectedChild(m_Content);
			}
			// FindSelectedChild gives a 1-based position among active children, or 0 if none is
			// on. Subtracting 3 and clamping at 0 leaves the first three rows unscrolled, so a 5th
			// selected row scrolls the content by 2 rows.
			m_SelectedChild -= 3;
			if (m_SelectedChild < 0)
			{
				m_SelectedChild = 0;
			}
			m_ContentRectTransform.localPosition = new Vector2(m_ContentRectTransform.localPosition.x, (float)m_SelectedChild * m_PrefabHeight);
			m_RecalcContent = false;
		}
	}

	private int CountActiveChildren(Transform t)
	{
		int count = 0;
		for (int i = 0; i < t.childCount; i++)
		{
			if (t.GetChild(i).gameObject.activeSelf)
			{
				count++;
			}
		}
		return count;
	}

	private int FindSelectedChild(Transform t)
	{
		int count = 0;
		int result = 0;
		for (int i = 0; i < t.childCount; i++)
		{
			if (t.GetChild(i).gameObject.activeSelf)
			{
				count++;
				Toggle toggle = t.GetChild(i).gameObject.GetComponent<Toggle>();
				if (toggle != null && toggle.isOn)
				{
					result = count;
				}
			}
		}
		return result;
	}
}
