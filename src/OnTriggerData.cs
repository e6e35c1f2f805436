/*
 * Holds the details of one trigger event for listeners: caster or recipient, amount range, trigger
 * type, element, weapon index, flags, IDs and tags.
 */
using UnityEngine;

public class OnTriggerData
{
	public ControllableCharacterBase 	m_CasterOrRecipient;
	public MinMaxRange					m_Amount;
	public ModuleEffect.TriggerType		m_TriggerType;
	public Element						m_Element;
	public int							m_WeaponIndex;
	public DamageHealFlags				m_DamageHealFlags;
	public int							m_AbilityOrEffectID;
	public int							m_Tags;
	public int							m_ModuleGroupID;
	
	public OnTriggerData()
	{
		m_Amount = new MinMaxRange();
	}
}
