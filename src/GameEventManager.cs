/*
 * Collects broadcast events as static UnityEvent properties, so senders and listeners meet without
 * holding references to each other: a sender calls Invoke on a property and every listener added
 * with AddListener runs with the passed arguments. The static constructor creates each event
 * before the class is first used, so no property starts out null. Typed events each get their own
 * empty subclass, which gives every event a distinct type even where two share argument types.
 * Subscriptions stay until removed with RemoveListener, so a listener that is destroyed must
 * unsubscribe itself.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public static class GameEventManager
{
    /// <summary>
    /// The empty subclass only fixes the argument type; Invoke passes the character to every
    /// listener.
    /// </summary>
    public class OnCharacterDespawnedEvent : UnityEvent<ControllableCharacterBase> { }
    /// <summary>
    /// The setters are public, so assigning a new event instance discards every listener attached
    /// to the old one.
    /// </summary>
    public static OnCharacterDespawnedEvent OnCharacterDespawned { get; set; }

    public class OnCharacterDeathEvent : UnityEvent<ControllableCharacterBase> { }
    public static OnCharacterDeathEvent OnCharacterDeath { get; set; }

    public class OnPostCharacterDeathEvent : UnityEvent<ControllableCharacterBase> { }
    public static OnPostCharacterDeathEvent OnPostCharacterDeath { get; set; }

    public class OnCharacterDisconnectedEvent : UnityEvent<ControllableCharacterBase> { }
    public static OnCharacterDisconnectedEvent OnCharacterDisconnected { get; set; }

    public class OnTargetSelectedEvent : UnityEvent<ControllableCharacterBase> { }
    public static OnTargetSelectedEvent OnTargetSelected { get; set; }


    public class OnCharacterCombatStatusChangedEvent : UnityEvent<ControllableCharacterBase> { }
    public static OnCharacterCombatStatusChangedEvent OnCharacterCombatStatusChanged { get; set; }

    public class OnAbilityUsedEvent : UnityEvent<AbilityHandler, ControllableCharacterBase> { }
    public static OnAbilityUsedEvent OnAbilityUsed { get; set; }

    public class OnTargetModeChangedEvent : UnityEvent<Ability, ControllableCharacterBase.TargetModeState> { }
    public static OnTargetModeChangedEvent OnTargetModeChanged { get; set; }

    /// <summary>
    /// Listeners receive an int, an attachment point and a bool, in that order; the detached event
    /// passes only the attachment point.
    /// </summary>
    public class OnItemAttachedEvent : UnityEvent<int, CharacterBase.AttachmentPoint, bool> { }
    public static OnItemAttachedEvent OnItemAttached { get; set; }

    public class OnItemDetachedEvent : UnityEvent<CharacterBase.AttachmentPoint> { }
    public static OnItemDetachedEvent OnItemDetached { get; set; }

    /// <summary>
    /// Parameterless events use UnityEvent directly and need no subclass.
    /// </summary>
    public static UnityEvent OnJetpackEquipped { get; set; }
    public static UnityEvent OnJetpackUnequipped { get; set; }

    public static UnityEvent OnRecalculatePlayerPassives { get; set; }

    public class OnInventoryChangedEvent : UnityEvent<CharacterBase> { }
    public static OnInventoryChangedEvent OnInventoryChanged { get; set; }

    
    /// <summary>
    /// These two share argument types but are distinct classes and separate instances, so invoking
    /// one never reaches the other's listeners.
    /// </summary>
    public class OnWeaponSpecialUpdatedEvent : UnityEvent<AbilityButton.ButtonType, WeaponSpecial.UpdateType, float, int> { }
    public static OnWeaponSpecialUpdatedEvent OnWeaponSpecialUpdated { get; set; }

    public class OnWeaponSpecialHUDUpdatedEvent : UnityEvent<AbilityButton.ButtonType, WeaponSpecial.UpdateType, float, int> { }
    public static OnWeaponSpecialHUDUpdatedEvent OnWeaponSpecialHUDUpdated { get; set; }


    public class OnAbilityQueuedEvent : UnityEvent<AbilityHandler, bool> { }
    public static OnAbilityQueuedEvent OnAbilityQueued { get; set; }

    public class OnHUDAbilityChangedEvent : UnityEvent<int, AbilityHandler> { }
    public static OnHUDAbilityChangedEvent OnHUDAbilityChanged { get; set; }

    public static UnityEvent OnHUDSceneLoaded { get; set; }

    public static UnityEvent OnDifficultyChanged { get; set; }

    public static UnityEvent OnLevelChanged { get; set; }

    public class OnXPAwardedEvent : UnityEvent<float, int> { }
    public static OnXPAwardedEvent OnXPAwarded { get; set; }

    public static UnityEvent OnComboAssigned { get; set; }

    public class OnAbilityButtonElementHighlightedEvent : UnityEvent<int> { }
    public static OnAbilityButtonElementHighlightedEvent OnAbilityButtonElementHighlighted { get; set; }

    /// <summary>
    /// The argument is one of the two PetStatsEventType values declared below.
    /// </summary>
    public class OnCalculatePetStatsEvent : UnityEvent<PetStatsEventType> { }
    /// <summary>
    /// A parameterless event declared between the pet stats event class and its property.
    /// </summary>
    public static UnityEvent OnRefreshHudAbilities { get; set; }
    public static OnCalculatePetStatsEvent OnCalculatePetStats { get; set; }

    public class OnPauseStateChangedEvent : UnityEvent<bool> { }
    public static OnPauseStateChangedEvent OnPauseStateChanged { get; set; }

    public class OnChannelledAbilityCancelledEvent : UnityEvent<Ability, ControllableCharacterBase> { }
    public static OnChannelledAbilityCancelledEvent OnChannelledAbilityCancelled { get; set; }

    public static UnityEvent OnSpawnAtZoneEnter { get; set; }


    public class OnJetpackAttachmentChangedEvent : UnityEvent<bool> { }
    public static OnJetpackAttachmentChangedEvent OnJetpackAttachmentChanged { get; set; }

    public class OnJetpackStateChangedEvent : UnityEvent<bool> { }
    public static OnJetpackStateChangedEvent OnJetpackStateChanged { get; set; }

    public class OnMinigameFigureDisconnectedEvent : UnityEvent<MiniGameFigure > { }
    public static OnMinigameFigureDisconnectedEvent OnMinigameFigureDisconnected { get; set; }

    public static UnityEvent OnMinigameRestarted { get; set; }

    /// <summary>
    /// Being nested, outside code refers to it as GameEventManager.PetStatsEventType.
    /// </summary>
    public enum PetStatsEventType
    {
        PlayerInventoryChange,
        PetProfileUpdate
    }

    /// <summary>
    /// Runs once, before the first access to any member. Creation order does not matter here
    /// because no event refers to another. A new event added above needs a line here, or its
    /// property stays null and AddListener throws.
    /// </summary>
    static GameEventManager()
    {
        OnCharacterDespawned = new OnCharacterDespawnedEvent();
        OnCharacterDeath = new OnCharacterDeathEvent();
        OnTargetSelected = new OnTargetSelectedEvent();
        OnCharacterCombatStatusChanged = new OnCharacterCombatStatusChangedEvent();
        OnAbilityUsed = new OnAbilityUsedEvent();
        OnPostCharacterDeath = new OnPostCharacterDeathEvent();
        OnCharacterDisconnected = new OnCharacterDisconnectedEvent();
        OnTargetModeChanged = new OnTargetModeChangedEvent();
        OnItemAttached = new OnItemAttachedEvent();
        OnItemDetached = new OnItemDetachedEvent();
        OnJetpackEquipped = new UnityEvent();
        OnJetpackUnequipped = new UnityEvent();

        OnRecalculatePlayerPassives = new UnityEvent();

        OnInventoryChanged = new OnInventoryChangedEvent();
        OnWeaponSpecialUpdated = new OnWeaponSpecialUpdatedEvent();
        OnWeaponSpecialHUDUpdated = new OnWeaponSpecialHUDUpdatedEvent();

        OnAbilityQueued = new OnAbilityQueuedEvent();

        OnHUDAbilityChanged = new OnHUDAbilityChangedEvent();

        OnHUDSceneLoaded = new UnityEvent();
        OnDifficultyChanged = new UnityEvent();
        OnLevelChanged = new UnityEvent();

        OnXPAwarded = new OnXPAwardedEvent();

        OnComboAssigned = new UnityEvent();

        OnAbilityButtonElementHighlighted = new OnAbilityButtonElementHighlightedEvent();

        OnCalculatePetStats = new OnCalculatePetStatsEvent();

        OnPauseStateChanged = new OnPauseStateChangedEvent();
        OnRefreshHudAbilities = new UnityEvent();
        OnChannelledAbilityCancelled = new OnChannelledAbilityCancelledEvent();

        OnSpawnAtZoneEnter = new UnityEvent();

        OnJetpackAttachmentChanged = new OnJetpackAttachmentChangedEvent();
        OnJetpackStateChanged = new OnJetpackStateChangedEvent();
        
        OnMinigameFigureDisconnected = new OnMinigameFigureDisconnectedEvent();

        OnMinigameRestarted = new UnityEvent();
    }
}
