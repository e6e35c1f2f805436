/*
 * Colours this object's mesh: a fixed colour out of combat, and a pulse between two colours while
 * in combat. SetCombatStatus switches the mode, and Update animates the pulse.
 */
using UnityEngine;
using Framework;

public class CombatTargetHighlight : MonoBehaviour
{
	public Color m_InCombatColour1, m_InCombatColour2, m_OutOfCombatColour;
	public float m_CycleSpeed = 180.0f;
	private MeshRenderer m_Renderer;
	public bool m_IsInCombat;
	private float m_CycleValue = 0.0f;
	private Material m_Material;

	private void Awake()
	{
		m_Renderer = GetComponent<MeshRenderer>();
		// Works on its own material instance, so colour changes stay on this renderer.
		m_Material = new Material(m_Renderer.material);
		m_Renderer.material = m_Material;
		m_IsInCombat = false;
	}

	public void SetCombatStatus(bool Value)
	{
		m_IsInCombat = Value;

		if(m_IsInCombat == true)
		{
			m_CycleValue = 0.0f;
		}
		else
		{
			m_Material.color = m_OutOfCombatColour;
		}
	}

	public void Update()
	{
		if(m_IsInCombat == false)
		{
			return;
		}

		// m_CycleSpeed is in degrees per second. At 180 it is pi radians per second, so |sin| goes
		// 0→1→0 and the colour pulses once per second.
		m_CycleValue = FloatExt.ConstrainSignedAngle(m_CycleValue + (m_CycleSpeed * Mathf.Deg2Rad * Time.deltaTime));

		float floatValue = Mathf.Abs(Mathf.Sin(m_CycleValue));

		m_Material.color = Color.Lerp(m_InCombatColour1, m_InCombatColour2, floatValue);
	}
}
