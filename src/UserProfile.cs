/*
 * Per-user pet profile state. The base class holds a synced array of pet profiles and a dictionary
 * from character id to profile that CreatePetLookup rebuilds from the array. GetPetProfile reads
 * only that dictionary, so it reflects the array as of the last rebuild. The client subclass
 * registers itself with GameCoreClient while enabled, builds the array in client mode and rebuilds
 * the lookup on inserts and replacements. Modify events, and replacements that change level or
 * either of the first two corestones, fire the pet-stats event. It also handles a server RPC that
 * shows a pet's tutorial and has a debug request to add a pet by character name.
 */
using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;

//---------------------------------------------------------------------------------------
public abstract class UserProfile : NetworkBehaviour
{
	//---------------------------------------------------------------------------------------
	// CONSTRUCTION
	//---------------------------------------------------------------------------------------

    [SyncAuto][SerializeField] protected SyncPetProfileArray m_PetProfiles;

	/// <summary>
	/// The 4 is only the dictionary's initial capacity; it grows as needed.
	/// </summary>
	protected Dictionary<int, SyncablePetProfile> m_PetLookup = new Dictionary<int, SyncablePetProfile>(4);

	//---------------------------------------------------------------------------------------
	protected void CreatePetLookup()
	{
		int NumPets	= m_PetProfiles.Count;
		// The map is rebuilt from scratch. Add throws if two profiles share a character id.
		m_PetLookup.Clear();

		for(int Index = 0; Index < NumPets; ++Index)
		{
			m_PetLookup.Add(m_PetProfiles[Index].m_CharacterID, m_PetProfiles[Index]);
		}
	}
	
	//---------------------------------------------------------------------------------------
	public SyncablePetProfile GetPetProfile(int CharacterID)
	{
		SyncablePetProfile Pet = null;
		// When the id is absent, TryGetValue leaves Pet null, so null is returned.
		m_PetLookup.TryGetValue(CharacterID, out Pet);

		return Pet;
	}

	//---------------------------------------------------------------------------------------
	public void DirtyPetProfile(int CharacterID)
	{
		// Only the first profile with this character id is marked dirty for resending; if none
		// matches, nothing happens.
		int NumPets	= m_PetProfiles.Count;
		
		for(int Index = 0; Index < NumPets; ++Index)
		{
			if(m_PetProfiles[Index].m_CharacterID == CharacterID)
			{
				m_PetProfiles.DirtyElement(Index);
				break;
			}
		}
	}

	//---------------------------------------------------------------------------------------
	public SyncPetProfileArray PetProfiles()
	{
		return m_PetProfiles;
	}
}

//---------------------------------------------------------------------------------------
[NetworkSyncId("User Profile")]
public class UserProfileClient : UserProfile
{
	//---------------------------------------------------------------------------------------
	// CONSTRUCTION
	//---------------------------------------------------------------------------------------

	//---------------------------------------------------------------------------------------
	private void OnEnable()
	{
		GameCoreClient.UserProfile = this;
	}

	//---------------------------------------------------------------------------------------
	private void OnDisable()
	{
		GameCoreClient.UserProfile = null;
	}

	//---------------------------------------------------------------------------------------
	public override void NetworkInitialise()
	{
		m_PetProfiles		= new SyncPetProfileArray(false);
		// The delegate signature picks the overload. Modify events, with one profile, go straight
		// to the stats event; replace events, with old and new profiles, rebuild the lookup first.
		// Removals are not hooked, so a removed profile stays in the lookup until the next insert
		// or replacement.
		m_PetProfiles.OnElementInserted	+= OnPetProfileAdded;
		m_PetProfiles.OnElementModified	+= OnPetProfileUpdated;
		m_PetProfiles.OnElementReplaced	+= OnPetProfileUpdated;
	}

	//---------------------------------------------------------------------------------------
	public void OnPetProfileAdded(int index, SyncablePetProfile _PetProfile)
	{
		// The whole lookup is rebuilt rather than just adding the one new entry.
		CreatePetLookup();
	}
	
	//---------------------------------------------------------------------------------------
	public void OnPetProfileUpdated(int index, SyncablePetProfile NewPetProfile)
	{
        GameEventManager.OnCalculatePetStats.Invoke(GameEventManager.PetStatsEventType.PetProfileUpdate);
	}
	
	//---------------------------------------------------------------------------------------
	public void OnPetProfileUpdated(int index, SyncablePetProfile OldPetProfile, SyncablePetProfile NewPetProfile)
	{
		// The lookup is rebuilt on every replacement. The stats event fires only when level or
		// corestone slot 0 or 1 differs. Example: level 3 to 4 fires it; identical values do not.
		// Both profiles need at least two corestone entries.
		CreatePetLookup();

		//Corestones are pointers at this point so we don't need to check then.
		if(OldPetProfile.m_Level != NewPetProfile.m_Level ||
		   OldPetProfile.m_Corestones[0] != NewPetProfile.m_Corestones[0] ||
		   OldPetProfile.m_Corestones[1] != NewPetProfile.m_Corestones[1])
		{
			OnPetProfileUpdated(index, NewPetProfile);
		}
	}

    //---------------------------------------------------------------------------------------
    public void AddPetProfilesModifiedCallback(Action callback)
    {
        m_PetProfiles.OnModified += callback;
    }

    //---------------------------------------------------------------------------------------
    public void RemovePetProfilesModifiedCallback(Action callback)
    {
        m_PetProfiles.OnModified -= callback;
    }
    
    //---------------------------------------------------------------------------------------
    [NetworkRPC]
    public void ShowPetTutorial(int CharacterID)
    {
        // A tutorial id of 0 means none is set. On success the main menu is hidden, the tutorial
        // is shown, and the method returns before the error log.
        var CharacterData = GameCore.CharacterDatabase.GetCharacter(CharacterID);
        if (CharacterData != null)
        {
            int TutorialID = CharacterData.CharacterTutorial;
            if (TutorialID != 0)
            {
                UIProxy._ShowMainMenu(false);
                UITutorialController.ShowTutorial(TutorialID);
                return;
            }
        }

        // Debug.Log rather than LogError, so this shows as an ordinary log entry.
        Debug.Log("ERROR - No Pet Tutorial setup: " + CharacterID);
    }

    //---------------------------------------------------------------------------------------
    public void DEBUG_AddPetProfile(string CharacterID)
    {
		// The name is resolved locally and the numeric id is sent. An unknown name sends nothing
		// and logs nothing.
		var Character = GameCore.CharacterDatabase.GetCharacter(CharacterID);
		if(Character != null)
        {
			NetworkRPC("AddPetProfile", Character.id);
        }
	}
}
