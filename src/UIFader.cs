/*
 * Plays full-screen fade transitions through a single static instance that other code reaches
 * through the static FadeToBlack and FadeFromBlack methods. A fade stores its type, direction and
 * callback. Update then moves fadetime between 0 and 1 over m_FadeDuration, drives the active
 * visual, and fires the callback once when fadetime reaches its end.
 */
using Framework;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIFader : MonoBehaviour
{
	public enum FadeType
	{
		Basic,
		Circle,
		FX1,
		Wibble,
		SmoothCircle,
		LeftRight,
		CentreOut,
		TopBottom,
		Spiral,
		Misc1,
		Misc2,
		Misc3,
		Misc4,
		Misc5,
		Misc6,
		Misc7,
		Misc8,
		Misc9,
		Misc10,
		MenuIn,
		MenuOut
	}

	public GameObject[] m_roots;

	public Image m_BasicSprite;

	public UISplineSprite m_CircleSprite;

	public UIFXSprite[] m_FX1Sprites;

	public GameObject m_FadeCanvas;

	private int dir;

	private float fadetime;

	public float m_FadeDuration = 0.4f;

	private Color m_col = Color.black;

	private FadeType m_FadeType;

	private UITransitionImage[] m_TransitionImages;

	private UITransitionImage m_CurrentTransition;

	/// <summary>
	/// Set in Start and cleared in OnDestroy; the static fade methods do nothing while it is null,
	/// and their callbacks do not run.
	/// </summary>
	private static UIFader m_Dialog = null;

	private event Action m_FadeCallback;

	private void Start()
	{
		m_Dialog = this;
		// Transition images are looked up by FadeType index, so the order of m_roots must match
		// the enum order.
		int count = m_roots.Length;
		m_TransitionImages = new UITransitionImage[count];
		for (int i = 0; i < count; i++)
		{
			UITransitionImage transitionImage = m_roots[i].GetComponent<UITransitionImage>();
			m_TransitionImages[i] = transitionImage;
		}
	}

	private void OnDestroy()
	{
		m_Dialog = null;
	}

	public void OnEnable()
	{
		dir = 0;
		fadetime = 0f;
	}

	public void _Show(bool bFlag)
	{
		UIHelpers.ShowGameObject(m_FadeCanvas, bFlag);
		// Only the bit for the current type is set; for example, Circle (1) gives a mask of 2.
		int show_mask = 1 << (int)m_FadeType;
		UIHelpers.ShowObjects(m_roots, show_mask);
		if (bFlag && m_FadeType == FadeType.FX1)
		{
			bool fadingFromBlack = false;
			// FX1 shows its first sprite when fading to black and its second when fading from
			// black, so dir must be set before this method runs.
			if (dir < 0)
			{
				fadingFromBlack = true;
			}
			UIHelpers.ShowGameObject(m_FX1Sprites[0].gameObject, !fadingFromBlack);
			UIHelpers.ShowGameObject(m_FX1Sprites[1].gameObject, fadingFromBlack);
		}
		m_CurrentTransition = m_TransitionImages[(int)m_FadeType];
	}

	public void Update()
	{
		// FX1 fades are not advanced here, so this method neither moves their progress nor fires
		// their callback.
		if (m_FadeType == FadeType.FX1)
		{
			return;
		}
		if (dir < 0)
		{
			// Progress changes by 1/m_FadeDuration per second; with 0.4, a full fade takes 0.4
			// seconds.
			fadetime -= Time.deltaTime * (1f / m_FadeDuration);
			fadetime = Mathf.Clamp(fadetime, 0f, 1f);
			m_CircleSprite.thickness = 1000f * fadetime;
			m_col.a = fadetime;
			m_BasicSprite.color = m_col;
			if (m_CurrentTransition != null)
			{
				// Maps progress 0..1 onto a cutoff of -1..1; for example, 0.5 gives 0.
				m_CurrentTransition.CutOff = UIHelpers.Remap(fadetime, 0f, 1f, -1f, 1f);
			}
			if (fadetime <= 0f)
			{
				dir = 0;
				DoFadeCallback();
			}
		}
		else if (dir > 0)
		{
			fadetime += Time.deltaTime * (1f / m_FadeDuration);
			fadetime = Mathf.Clamp(fadetime, 0f, 1f);
			m_CircleSprite.thickness = 1000f * fadetime;
			m_col.a = fadetime;
			m_BasicSprite.color = m_col;
			if (m_CurrentTransition != null)
			{
				m_CurrentTransition.CutOff = UIHelpers.Remap(fadetime, 0f, 1f, -1f, 1f);
			}
			if (fadetime >= 1f)
			{
				dir = 0;
				DoFadeCallback();
			}
		}
		// A finished fade from black, or an enable with no fade started, hides the canvas. A
		// finished fade to black stays shown.
		if (dir == 0 && fadetime <= 0f)
		{
			_Show(bFlag: false);
		}
	}

	/// <summary>
	/// The callback is cleared before it runs so it fires once; a callback that starts a new fade
	/// keeps that new callback.
	/// </summary>
	public void DoFadeCallback()
	{
		if (this.m_FadeCallback != null)
		{
			Action callback = this.m_FadeCallback;
			this.m_FadeCallback = null;
			callback();
		}
	}

	public void DoFadeOutCallback()
	{
		_Show(bFlag: false);
		DoFadeCallback();
	}

	public void _FadeToBlack(FadeType fadetype, Action callback)
	{
		m_FadeType = fadetype;
		// dir is set before _Show because the FX1 branch in _Show reads it to choose a sprite.
		dir = 1;
		_Show(bFlag: true);
		fadetime = 0f;
		this.m_FadeCallback = callback;
	}

	public void _FadeFromBlack(FadeType fadetype, Action callback)
	{
		m_FadeType = fadetype;
		dir = -1;
		_Show(bFlag: true);
		fadetime = 1f;
		this.m_FadeCallback = callback;
	}

	public float GetFadeTime()
	{
		return fadetime;
	}

	public FadeType GetFadeType()
	{
		return m_FadeType;
	}

	public static void FadeToBlack(FadeType fadetype)
	{
		FadeToBlack(fadetype, null);
	}

	public static void FadeToBlack(FadeType fadetype, Action callback)
	{
		if (m_Dialog != null)
		{
			m_Dialog._FadeToBlack(fadetype, callback);
		}
	}

	public static void FadeFromBlack(FadeType fadetype)
	{
		FadeFromBlack(fadetype, null);
	}

	public static void FadeFromBlack(FadeType fadetype, Action callback)
	{
		if (m_Dialog != null)
		{
			m_Dialog._FadeFromBlack(fadetype, callback);
		}
	}
}
