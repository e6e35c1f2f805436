/*
 * Switches groups of UI graphics between two colour states. Each entry pairs a target (Image,
 * RawImage, Outline or UIGradient) with a restore value and a set value. The two parameterless
 * public methods walk all four arrays in the same order and apply one value or the other, skipping
 * entries whose target is unassigned, so calling them alternately flips the whole group back and
 * forth any number of times.
 */
using UnityEngine;
using UnityEngine.UI;



public class UIColourSetAnimationEvents : MonoBehaviour 
{
	[System.Serializable]
	public class imageColour
	{
		public Image	m_Image				= null;
		public Color	m_Colour			= Color.white;
		public Color	m_SetColour			= Color.white;
	}

	[System.Serializable]
	public class rawImageColour
	{
		public RawImage	m_RawImage			= null;
		public Color	m_Colour			= Color.white;
		public Color	m_SetColour			= Color.white;
	}

	[System.Serializable]
	public class outlineColour
	{
		public Outline	m_Outline			= null;
		public Color	m_Colour			= Color.white;
		public Color	m_SetColour			= Color.white;
	}


	[System.Serializable]
	public class GradientColour
	{
		public UIGradient m_UIGradient		= null;
		public Gradient	m_Gradient			= new Gradient();
		public Gradient	m_SetGradient		= new Gradient();
	}


	/// <summary>
	/// The four arrays must be non-null, since each loop reads Length directly; an empty array just
	/// contributes nothing.
	/// </summary>
	public	imageColour[] 	m_ImageColour;
	public 	rawImageColour[] 	m_RawImageColour;
	public	outlineColour[] m_OutlineColour;
	public	GradientColour[]m_GradientColour;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}


	/// <summary>
	/// Applies every entry's m_Colour or m_Gradient. These are stored inspector values, not colours
	/// captured from the targets at runtime, so they must be set to match the intended original
	/// look.
	/// </summary>
	public void RestoreImageColour()
	{
		for(int i = 0; i < m_ImageColour.Length; i++)
		{
			if(m_ImageColour[i].m_Image != null)
			{
				m_ImageColour[i].m_Image.color = m_ImageColour[i].m_Colour;
			}		
		}

		for(int i = 0; i < m_RawImageColour.Length; i++)
		{
			if(m_RawImageColour[i].m_RawImage != null)
			{
				m_RawImageColour[i].m_RawImage.color = m_RawImageColour[i].m_Colour;
			}		
		}

		for(int i = 0; i < m_OutlineColour.Length; i++)
		{
			if(m_OutlineColour[i].m_Outline != null)
			{
				m_OutlineColour[i].m_Outline.effectColor = m_OutlineColour[i].m_Colour;
			}		
		}

		for(int i = 0; i < m_GradientColour.Length; i++)
		{
			// Gradient entries are the only ones followed by a ForceUpdate call after assignment;
			// the Image, RawImage and Outline entries rely on the plain colour assignment alone.
			if(m_GradientColour[i].m_UIGradient != null)
			{
				m_GradientColour[i].m_UIGradient.m_ColourGradient = m_GradientColour[i].m_Gradient;
				m_GradientColour[i].m_UIGradient.ForceUpdate();
			}
		}
	}



	/// <summary>
	/// Same walk as RestoreImageColour, but applying m_SetColour and m_SetGradient instead.
	/// </summary>
	public void SetImageColour()
	{
		for(int i = 0; i < m_ImageColour.Length; i++)
		{
			if(m_ImageColour[i].m_Image != null)
			{
				m_ImageColour[i].m_Image.color = m_ImageColour[i].m_SetColour;
			}		
		}

		for(int i = 0; i < m_RawImageColour.Length; i++)
		{
			if(m_RawImageColour[i].m_RawImage != null)
			{
				m_RawImageColour[i].m_RawImage.color = m_RawImageColour[i].m_SetColour;
			}		
		}

		for(int i = 0; i < m_OutlineColour.Length; i++)
		{
			if(m_OutlineColour[i].m_Outline != null)
			{
				m_OutlineColour[i].m_Outline.effectColor = m_OutlineColour[i].m_SetColour;
			}		
		}
			
		for(int i = 0; i < m_GradientColour.Length; i++)
		{
			if(m_GradientColour[i].m_UIGradient != null)
			{
				m_GradientColour[i].m_UIGradient.m_ColourGradient = m_GradientColour[i].m_SetGradient;
				m_GradientColour[i].m_UIGradient.ForceUpdate();
			}
		}
	}
}
