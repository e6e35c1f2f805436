/*
 * Fills one character slot in the UI: sets the name text, points the optional 3D character view at
 * a database ID and refreshes it, and hands a character overview to the optional toy status
 * widget.
 */
using UnityEngine;

using UnityEngine.UI;

public class UICharacterSlot : MonoBehaviour 
{
	public Text			m_NameText;

	public Toggle	m_ToggleObject;
	public UI3DCharacter m_Character;
	public UIToyStatus m_ToyStatus;
    
	
	public void ClearCharacterOverview()
	{
		if(m_ToyStatus != null)
		{
			m_ToyStatus.SetCharacterOverview(null);		
		}
	}
	
	


	//----------------------------------------------------------
	public void UpdateCharacterSlot(string name, string details, int CharacterDatabaseID,CharacterOverview charoverview)
	{
		m_NameText.text = name;

	
		if(m_Character != null)
		{
			m_Character.CharacterDatabaseID = CharacterDatabaseID;
			m_Character.Refresh();
		}		

		// A null overview leaves the toy status showing its previous overview;
		// ClearCharacterOverview is the way to blank it.
		if(m_ToyStatus != null && charoverview != null)
		{
			m_ToyStatus.SetCharacterOverview(charoverview);			
		}



	}

}
