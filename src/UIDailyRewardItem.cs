/*
 * Fills one reward row's name and description from an Item and hides the row when given null;
 * negative IDs show the item's raw name, other IDs look up playerFacingName in the text database.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDailyRewardItem : MonoBehaviour
{
	public Text m_ItemName;
	public Text m_ItemDescription;

	public Animator m_Animator;

	public void UpdateItemDetails(Item item)
	{
		if (item == null)
		{
			UIHelpers.ShowGameObject(gameObject, false);
			return;
		}

		m_ItemDescription.text = UITextHelpers.GetItemDescription(item);
		if (item.id < 0)
		{
			m_ItemName.text = item.name;
		}
		else
		{
			m_ItemName.text = GameCoreClient.TextDatabase.Text(item.playerFacingName);
		}
		UIHelpers.ShowGameObject(gameObject, true);
	}
}
