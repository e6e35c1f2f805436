using Framework;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Label setter for a fixed array of Text fields; no bounds check, so the array must hold the index
/// being written.
/// </summary>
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

public class UIEnableObject : MonoBehaviour
{
	public GameObject[] m_ObjectToEnable;

	/// <summary>
	/// Runs each time this object is enabled, so the listed objects come back on even if something
	/// hid them meanwhile. Null entries are skipped.
	/// </summary>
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

public class UIEnemyHealthbar : MonoBehaviour
{
	private NPCBase m_NPC;

	public GameObject m_HealthBarRoot;

	public UISplineSprite m_HealthBar;

	public GameObject m_NameFrame;

	public Text m_NameText;

	public Canvas m_Canvas;

	/// <summary>
	/// Expects to sit directly under an NPCBase; a parent without one makes m_NPC null here and the
	/// name lookup throws.
	/// </summary>
	private void OnEnable()
	{
		m_NPC = base.transform.parent.GetComponent<NPCBase>();
		m_NameText.text = m_NPC.gameObject.name;
		ShowHealthBar(bFlag: false);
	}

	private void Update()
	{
		// Skips the frame without touching visibility, so a bar shown before the NPC went
		// invisible or the player vanished stays as it was.
		if (!(m_NPC != null) || m_NPC.IsInvisible() || !(PlayerBase.Player != null))
		{
			return;
		}
		ControllableCharacterBase currentTarget = PlayerBase.Player.CombatHandler().CurrentTarget();
		// Shown for the player's current target, or for any living NPC in combat. Dead NPCs in
		// combat lose the bar unless targeted.
		if (m_NPC == currentTarget || (m_NPC.CombatHandler().IsInCombat() && m_NPC.GetStatsComponent().m_CurrentHealth > 0f))
		{
			ShowHealthBar(bFlag: true);
			ShowNameFrame(m_NPC == currentTarget);
			// The targeted NPC's canvas sorts one above others (11 vs 10) so its bar draws on top
			// where bars overlap.
			int sortVal = 10;
			if (m_NPC == currentTarget)
			{
				sortVal = 11;
			}
			SetCanvasSortValue(sortVal);
			// Inverts the NPC's scale so the bar keeps a constant size; an NPC scaled 2x gives
			// this transform 0.5x. A zero scale axis would yield infinity.
			Vector3 localScale = m_NPC.gameObject.transform.localScale;
			localScale.x = 1f / localScale.x;
			localScale.y = 1f / localScale.y;
			localScale.z = 1f / localScale.z;
			base.transform.localScale = localScale;
			// Places the bar 0.4 units above the top of the character capsule.
			m_HealthBarRoot.transform.localPosition = m_HealthBarRoot.transform.localPosition.WithY(m_NPC.CharacterController().CapsuleTop().y + 0.4f);
			// Health fraction for the fill, e.g. 30 of 120 gives 0.25. Not clamped, so overheal or
			// a zero max leaks through.
			float fillAmount = m_NPC.GetStatsComponent().m_CurrentHealth / m_NPC.GetStatsComponent().MaxHealth();
			m_HealthBar.fillAmount = fillAmount;
		}
		else
		{
			ShowHealthBar(bFlag: false);
		}
	}

	private void SetCanvasSortValue(int sortVal)
	{
		if (m_Canvas != null && m_Canvas.sortingOrder != sortVal)
		{
			m_Canvas.sortingOrder = sortVal;
		}
	}

	private void ShowHealthBar(bool bFlag)
	{
		if (m_HealthBarRoot != null)
		{
			if (bFlag)
			{
				// Checks the current state first so SetActive is only called on an actual change.
				if (!m_HealthBarRoot.activeInHierarchy)
				{
					m_HealthBarRoot.SetActive(value: true);
				}
			}
			else if (m_HealthBarRoot.activeInHierarchy)
			{
				m_HealthBarRoot.SetActive(value: false);
			}
		}
	}

	private void ShowNameFrame(bool bFlag)
	{
		if (!(m_NameFrame != null))
		{
			return;
		}
		if (bFlag)
		{
			// The name is refreshed only when the frame turns on, not while it stays visible.
			if (!m_NameFrame.activeInHierarchy)
			{
				m_NameFrame.SetActive(value: true);
				m_NameText.text = m_NPC.gameObject.name;
			}
		}
		else if (m_NameFrame.activeInHierarchy)
		{
			m_NameFrame.SetActive(value: false);
		}
	}
}

/// <summary>
/// Sizes a list to at most three entries tall and scrolls it so the toggled-on entry is in view.
/// </summary>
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
			// Row height comes from the prefab's LayoutElement minHeight; every row is assumed to
			// share it.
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
		// Caps the visible height at three rows; longer lists scroll.
		if (m_ActiveChildren > 3)
		{
			m_ActiveChildren = 3;
		}
		m_LayoutElement.minHeight = m_PrefabHeight * (float)m_ActiveChildren;
		// Scrolling waits for the next Update instead of happening here.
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
			// FindSelectedChild is 1-based, so subtracting three scrolls only past the first three
			// rows. Selection at active row 5 scrolls up by 2 row heights; rows 1 to 3, or none
			// selected, stay at 0.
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

	/// <summary>
	/// Returns the 1-based position among active children of the last toggled-on Toggle, or 0 when
	/// none is on. Inactive children are not counted.
	/// </summary>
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

/// <summary>
/// Full-screen fade driven through a static instance. fadetime runs 0 (clear) to 1 (black); dir is
/// +1 to black, -1 to clear, 0 at rest.
/// </summary>
public class UIFader : MonoBehaviour
{
	/// <summary>
	/// Enum order matters: each value is a bit index into m_roots and an index into
	/// m_TransitionImages, so the root array must follow this order.
	/// </summary>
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

	private static UIFader m_Dialog = null;

	private event Action m_FadeCallback;

	/// <summary>
	/// Registers the instance for the static calls. Before Start, or after destroy, the static
	/// fades do nothing and their callbacks never run.
	/// </summary>
	private void Start()
	{
		m_Dialog = this;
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
		// One bit per fade type, so only the root matching the current type is shown; Spiral (8)
		// gives mask 256.
		int show_mask = 1 << (int)m_FadeType;
		UIHelpers.ShowObjects(m_roots, show_mask);
		// FX1 picks one of two sprites by direction; fading from black shows the second.
		if (bFlag && m_FadeType == FadeType.FX1)
		{
			bool fadingFromBlack = false;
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
		// FX1 gets no timing here; it ends only through DoFadeOutCallback or a new fade.
		if (m_FadeType == FadeType.FX1)
		{
			return;
		}
		if (dir < 0)
		{
			// Dividing by m_FadeDuration makes a full fade take that many seconds; 0.4 advances
			// 2.5 per second.
			fadetime -= Time.deltaTime * (1f / m_FadeDuration);
			fadetime = Mathf.Clamp(fadetime, 0f, 1f);
			m_CircleSprite.thickness = 1000f * fadetime;
			m_col.a = fadetime;
			m_BasicSprite.color = m_col;
			if (m_CurrentTransition != null)
			{
				// Maps fadetime 0..1 to cutoff -1..1, so 0.5 gives 0.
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
		// Once fully clear and idle the fader hides itself every frame; a fully black fader stays
		// visible.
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

	/// <summary>
	/// Callback is set after _Show so a fade started from within it is not affected by ordering
	/// here.
	/// </summary>
	public void _FadeToBlack(FadeType fadetype, Action callback)
	{
		m_FadeType = fadetype;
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

/// <summary>
/// Hides its own object, then asks the flourish popup to show whatever is queued next.
/// </summary>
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
