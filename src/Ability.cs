using System;
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public class NPCAbilityCastCriteria
{
	public ModuleEffect.RecipientType m_Recipient;
	public ConditionalData m_ConditionalData;
	public RecipientAreaData m_RecipientAreaData;

	public NPCAbilityCastCriteria()
	{
		m_Recipient = ModuleEffect.RecipientType.None;

		// m_ConditionalData is assigned a field without being created first, so ConditionalData
		// must be a struct for this line to work.
		m_ConditionalData.m_Condition = ConditionalData.Condition.None;
	}
}

[Serializable]
public class Ability
{
	[Flags]
	public enum AbilityFlags
	{
		ActivateTargetMode = 0x00000001,
		AutoAttackAbility = 0x00000002,
		/// <summary>
		/// Checked by IsSelfTargeting.
		/// </summary>
		TargetSelf = 0x00000004,	//	This overides all other targeting rules and will never call TryGetTarget
		CanCastWhilstMoving = 0x00000008,
		IsManualAttack = 0x00000010,	//	Manual target acquire for non aoe abilities
		ComboAbility = 0x00000020,
		Uninterruptible = 0x00000040,	//	Stun, Interrupt, Silence and Knockback has no affect during cast
		RotateToTarget = 0x00000080,	//	Face target direction as cast begins, but don't rotate during cast
		InitiateCoolDownOnCastStart = 0x00000100,	//	To prevent triggering this abilities cool down in DispatchOrder
		DisableNavigation = 0x00000200,	//	Used for Into animation for abilities that can be cast whilst moving
		NoComboMultiplier = 0x00000400,	//	Projectile impact timing will vary and affect combo advantage
		DisableRotation = 0x00000800,
		SucceedIfOutOfRange = 0x00001000, //	Ability will continue to cast even if target is out of range
		Channelled = 0x00002000, //	Char can cast other abilities during cast
		LoseTargetOnCastComplete = 0x00004000, //	Character led to lose target
	};

	public string m_Name;
	public string m_Description;
	[Text]
	public int m_ShortDescription;
	[Text]
	public int m_LongDescription;
	public int m_ID;
	[Text]
	public int m_PlayerFacingName;
	[GameAsset] 
	public int m_HudIcon;

	public NPCAbilityCastCriteria m_NPCCastCriteria;

	[JsonConverter(typeof(StringEnumConverter))]
	public Element m_Element;
	public AbilityVFXData m_VFXData;

	public int m_CastingSFXID;
	public int m_OneShotSFXID;

	public float m_Range;
	public float m_CastTime;
	public float m_AttackRecastDelay;
	public float m_GlobalAttackRecastDelay;
	public float m_CoolDown;
	public int m_ResourceCost;

	public int[] m_Modules;

	[JsonConverter(typeof(StringEnumConverter))]
	public IntoAndLoopCastAnims m_IntoAnim;
	[JsonConverter(typeof(StringEnumConverter))]
	public IntoAndLoopCastAnims m_LoopAnim;
	[JsonConverter(typeof(StringEnumConverter))]
	public OutOfCastAnims m_OutOfAnim;

    public float m_TargetModeRadius;

	[JsonConverter(typeof(StringEnumConverter))]
	public ConditionalData.WieldType m_RequiredItemType;

	[JsonConverter(typeof(StringEnumConverter))]
	public AbilityFlags m_Flags;

    /// <summary>
    /// These defaults apply to any field the JSON leaves out. For example, a missing range gives 10
    /// and a missing global recast delay gives 0.5.
    /// </summary>
    public Ability()
    {
		// Starts as an empty array rather than null, so code can loop over the modules without a
		// null check.
		m_Modules = new int[0];
		m_Range = 10f;
		m_GlobalAttackRecastDelay = 0.5f;
		m_RequiredItemType = ConditionalData.WieldType.None;

		m_IntoAnim = IntoAndLoopCastAnims.None;
		m_LoopAnim = IntoAndLoopCastAnims.None;
		m_OutOfAnim = OutOfCastAnims.None;

		m_NPCCastCriteria = new NPCAbilityCastCriteria();
    }
	
    public bool ActivateTargetMode()
    {
        return ((m_Flags & AbilityFlags.ActivateTargetMode) != 0);
    }

	public bool IsAutoAttackAbility()
	{
		return ((m_Flags & AbilityFlags.AutoAttackAbility) != 0);
	}

	public bool IsSelfTargeting()
	{
		return ((m_Flags & AbilityFlags.TargetSelf) != 0);
    }

    public bool CanCastWhilstMoving()
    {
        return ((m_Flags & AbilityFlags.CanCastWhilstMoving) != 0);
    }

    public bool RotateToTarget()
    {
        return ((m_Flags & AbilityFlags.RotateToTarget) != 0);
    }
	
    public bool InitiateCoolDownOnCastStart()
    {
        return ((m_Flags & AbilityFlags.InitiateCoolDownOnCastStart) != 0);
    }
	
    public bool IsUninterruptible()
    {
        return ((m_Flags & AbilityFlags.Uninterruptible) != 0);
    }

    public bool DisableNavigation()
    {
        return ((m_Flags & AbilityFlags.DisableNavigation) != 0);
    }

    public bool DisableRotation()
    {
        return ((m_Flags & AbilityFlags.DisableRotation) != 0);
    }

    public bool IsManualAttack()
    {
        return ((m_Flags & AbilityFlags.IsManualAttack) != 0);
    }

    public bool IsComboAbility()
    {
        return ((m_Flags & AbilityFlags.ComboAbility) != 0);
    }

    public bool NoComboMultiplier()
    {
        return ((m_Flags & AbilityFlags.NoComboMultiplier) != 0);
    }

    public bool SucceedIfOutOfRange()
    {
        return ((m_Flags & AbilityFlags.SucceedIfOutOfRange) != 0);
    }

    public bool IsChannelled()
    {
        return ((m_Flags & AbilityFlags.Channelled) != 0);
    }

    public bool LoseTargetOnCastComplete()
    {
        return ((m_Flags & AbilityFlags.LoseTargetOnCastComplete) != 0);
    }

    /// <summary>
    /// This replaces every flag instead of adding one. Any flags set earlier, such as TargetSelf,
    /// are cleared.
    /// </summary>
    public void SetAsAutoAttack()
    {
        m_Flags = AbilityFlags.AutoAttackAbility;
    }

	public override string ToString()
	{
		return m_Name;
	}
};


public class OrderVFXArray
{
	public OrderVFXEntry[] m_VFXList = new OrderVFXEntry[0];
};


public class OrderVFXEntry
{
	public int m_ID;
	public int[] m_VFXPrefabs;
};
