/*
 * Holds the ability, module and module-effect databases, one object pool per kind of runtime
 * ability object, a shared auto-attack ability and the icons shown when an ability can't be used.
 * The constructor builds the pools and work collections, but Initialise must run before any
 * database query or icon lookup, because those fields stay null until it does. Callers take pooled
 * objects from the Next or Allocate methods and give each back through the matching Free method.
 */
using System.Collections.Generic;
using Framework;
using UnityEngine;

[System.Serializable]
public class AbilityManager
{
    [SerializeField]
    AbilityDatabase m_AbilityDatabase;

    ModuleDatabase m_ModuleDatabase;
    ModuleEffectDatabase m_ModuleEffectDatabase;

    /// <summary>
    /// Each pool is created in the constructor with the size passed there: 256 for handlers,
    /// effects, stacking effects and shields, 64 for pet lists, 32 for channelled infos and 16 for
    /// effect lists.
    /// </summary>
    ObjectPool<AbilityHandler> m_AbilityHandlerPool;
    ObjectPool<AbilityEffect> m_AbilityEffectsPool;
    ObjectPool<NonGlobalStackingEffect> m_NonGlobalStackingEffectsPool;
    ObjectPool<ShieldEffect> m_ShieldEffectPool;
    ObjectPool<PetList> m_PetListPool;
    ObjectPool<ChannelledAbilityInfo> m_ChannelledAbilityPool;
    ObjectPool<AbilityEffectList> m_AbilityEffectListPool;

    //Work variables
    public List<NonGlobalStackingEffect>                m_WorkSourceGroupList;      //Work variables
    /// <summary>
    /// These work collections are created once with preset capacities and are public so callers can
    /// reuse them instead of allocating new ones; nothing in this class clears or fills them.
    /// </summary>
    public Dictionary<ControllableCharacterBase, NonGlobalStackingEffect>   m_WorkSourceGroupCounter;
    public Dictionary<int, int>                         m_WorkGroupCounter;

    Ability m_AutoAttackAbility;

    List<Sprite> m_AbilityUnavailableIcons;

    public AbilityManager()
    {
        // Built once here and returned as the same instance by AutoAttackAbility, so every caller
        // shares one auto-attack definition.
        m_AutoAttackAbility = new Ability();
        m_AutoAttackAbility.SetAsAutoAttack();

        //Init pools
        m_AbilityHandlerPool = new ObjectPool<AbilityHandler>(256);
        m_AbilityEffectsPool = new ObjectPool<AbilityEffect>(256);
        m_NonGlobalStackingEffectsPool = new ObjectPool<NonGlobalStackingEffect>(256);
        m_ShieldEffectPool = new ObjectPool<ShieldEffect>(256);
        m_PetListPool = new ObjectPool<PetList>(64);
        m_ChannelledAbilityPool = new ObjectPool<ChannelledAbilityInfo>(32);
        m_AbilityEffectListPool = new ObjectPool<AbilityEffectList>(16);

        m_WorkSourceGroupList = new List<NonGlobalStackingEffect>(32);
        m_WorkSourceGroupCounter = new Dictionary<ControllableCharacterBase, NonGlobalStackingEffect>(32);
        m_WorkGroupCounter = new Dictionary<int, int>(256);
    }

    public ObjectPool<AbilityHandler> AbilityHandlerPool()
    {
        return m_AbilityHandlerPool;
    }

    public ObjectPool<AbilityEffect> AbilityEffectsPool()
    {
        return m_AbilityEffectsPool;
    }

    public ObjectPool<NonGlobalStackingEffect> NonGlobalStackingEffectsPool()
    {
        return m_NonGlobalStackingEffectsPool;
    }

    public ObjectPool<ShieldEffect> ShieldEffectPool()
    {
        return m_ShieldEffectPool;
    }

    public ObjectPool<PetList> PetListPool()
    {
        return m_PetListPool;
    }

    public ObjectPool<ChannelledAbilityInfo> ChannelledAbilityPool()
    {
        return m_ChannelledAbilityPool;
    }

    public ObjectPool<AbilityEffectList> AbilityEffectListPool()
    {
        return m_AbilityEffectListPool;
    }

    public Ability AutoAttackAbility()
    {
        return m_AutoAttackAbility;
    }

    public void Initialise()
    {
        m_AbilityDatabase = GameCore.AbilityDatabase;

        // The module and effect databases are loaded here rather than in the constructor, so
        // GetModule and GetModuleEffect throw a NullReferenceException if called before
        // Initialise.
        m_ModuleDatabase = ModuleDatabase.CreateFrom("Modules");
        m_ModuleEffectDatabase = ModuleEffectDatabase.CreateFrom("Effects");

        // The list is indexed by the integer value of AbilityStatus, so the order of the Add calls
        // is the mapping; a null entry means that status has no icon, and the nine entries cover
        // indices 0 to 8.
        m_AbilityUnavailableIcons = new List<Sprite>(9);
        m_AbilityUnavailableIcons.Add(null);
        m_AbilityUnavailableIcons.Add(GameCoreClient.GameAssetDatabase.Load<Sprite>("AbilityInsufficientMana"));
        m_AbilityUnavailableIcons.Add(GameCoreClient.GameAssetDatabase.Load<Sprite>("AbilityRequiredItem"));
        m_AbilityUnavailableIcons.Add(null);
        m_AbilityUnavailableIcons.Add(GameCoreClient.GameAssetDatabase.Load<Sprite>("AbilitySilenced"));
        m_AbilityUnavailableIcons.Add(null);
        m_AbilityUnavailableIcons.Add(null);
        m_AbilityUnavailableIcons.Add(null);
        m_AbilityUnavailableIcons.Add(null);
    }

    public Sprite GetAbilityUnavailableIcon(AbilityStatus Status)
    {
        // A status with integer value 2 returns the sprite loaded as AbilityRequiredItem, while
        // value 3 returns null; a value outside 0 to 8 throws ArgumentOutOfRangeException.
        return m_AbilityUnavailableIcons[(int)Status];
    }

    //Database queries
    public Ability GetAbility(int ID)
    {
        return m_AbilityDatabase.GetAbility(ID);
    }

    public OrderVFXEntry GetOrderVFX(int ID)
    {
        return m_AbilityDatabase.GetOrderVFX(ID);
    }

    public Module GetModule(int ID)
    {
        return m_ModuleDatabase.GetModule(ID);
    }

    public ModuleEffect GetModuleEffect(int ID)
    {
        return m_ModuleEffectDatabase.GetModuleEffect(ID);
    }

    public AbilityEffect NextAbilityEffect()
    {
        return m_AbilityEffectsPool.Allocate();
    }

    public void FreeAbilityEffect(AbilityEffect _AbilityEffect)
    {
        // Only this pool gets an already-freed check: it logs an error naming the effect's module
        // effect, then still passes the effect to Free.
        if (m_AbilityEffectsPool.Contains(_AbilityEffect))
            Debug.LogError("Ability effect already freed " + _AbilityEffect.m_ModuleEffect.m_Name);

        m_AbilityEffectsPool.Free(_AbilityEffect);
    }

    public AbilityHandler NextAbilityHander()
    {
        return m_AbilityHandlerPool.Allocate();
    }

    /// <summary>
    /// Unlike FreeAbilityEffect, this and the other Free methods pass the object straight to the
    /// pool with no check.
    /// </summary>
    public void FreeAbilityHandler(AbilityHandler _AbilityHandler)
    {
        m_AbilityHandlerPool.Free(_AbilityHandler);
    }

    public PetList AllocatePetList()
    {
        return m_PetListPool.Allocate();
    }

    public void FreePetList(PetList _PetList)
    {
        m_PetListPool.Free(_PetList);
    }

    public ShieldEffect NextShieldEffect()
    {
        return m_ShieldEffectPool.Allocate();
    }

    public void FreeShieldEffect(ShieldEffect _ShieldEffect)
    {
        m_ShieldEffectPool.Free(_ShieldEffect);
    }

    public NonGlobalStackingEffect AllocateNonGlobalStackingEffect()
    {
        return m_NonGlobalStackingEffectsPool.Allocate();
    }

    public void FreeNonGlobalStackingEffect(NonGlobalStackingEffect Instance)
    {
        m_NonGlobalStackingEffectsPool.Free(Instance);
    }

    public ChannelledAbilityInfo AllocateChannelledAbilityInfo()
    {
        return m_ChannelledAbilityPool.Allocate();
    }

    public void FreeChannelledAbilityInfo(ChannelledAbilityInfo _ChannelledAbilityInfo)
    {
        m_ChannelledAbilityPool.Free(_ChannelledAbilityInfo);
    }

    public AbilityEffectList AllocateAbilityEffectList()
    {
        return m_AbilityEffectListPool.Allocate();
    }

    public void FreeAbilityEffectList(AbilityEffectList _AbilityEffectList)
    {
        m_AbilityEffectListPool.Free(_AbilityEffectList);
    }
}
