/*
 * Sets the text of its Text components; SetText writes only the first.
 */
using Framework;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIDynamicText : MonoBehaviour
{
	public Text[] m_text;

	public void SetText(string text)
	{
		m_text[0].text = text;
	}

	public void SetTextIndex(int index, string text)
	{
		m_text[index].text = text;
	}
}
