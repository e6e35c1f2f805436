/*
 * On Start, gives every assigned target graphic a shared material picked by m_MaterialIndex from
 * one of UIMaterialCopy's two static arrays. If both flags are set, the grey array wins because it
 * is checked second. If neither flag is set, nothing is changed.
 */
using UnityEngine;

using UnityEngine.UI;

public class UICopyMaterial : MonoBehaviour 
{
	[Header( "Replace Material of")]
	public Image m_Image;
	[Header( "Or")]
	public Text m_Text;
	[Header( "Or")]
	public UISplineSprite   m_UISplineSprite;
	[Header( "Or")]
	public RawImage m_RawImage;
	[Header( "As")]
	public bool m_MaterialCopy01 = false;
	public bool m_MaterialCopy01Grey = false;
	/// <summary>
	/// Must be a valid index into whichever array is chosen, or Start throws.
	/// </summary>
	public int m_MaterialIndex = 0;

	// Use this for initialization
	void Start () 
	{
		Material mat = null;
		bool bSet = false;

		if(m_MaterialCopy01)
		{
			mat = UIMaterialCopy.m_MatCopy[m_MaterialIndex];
			bSet = true;
		}

		if(m_MaterialCopy01Grey)
		{
			mat = UIMaterialCopy.m_MatCopyGrey[m_MaterialIndex];
			bSet = true;
		}

		if(bSet)
		{
			if(m_Image != null)
			{
				m_Image.material = mat;
			}

			if(m_Text != null)
			{
				m_Text.material = mat;
			}

			if(m_UISplineSprite != null)
			{
				m_UISplineSprite.material = mat;
			}

			if(m_RawImage != null)
			{
				m_RawImage.material = mat;
			}
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
