/*
 * Fills a popup with a card's 3D model, name and a description for a card id, and hides itself on
 * OnClose. CardCarousel calls one Show method and then activates the object. The physical variant
 * shows the card's own description. The in-game variant shows the card's reward description and,
 * for combo rewards, adds the linked ability's description after a blank line.
 */
using Framework;
using UnityEngine;
using UnityEngine.UI;

public class CardCarouselInfoPopup : MonoBehaviour
{
    public UI3DCard Card;
    public UIGameText CardName;
    public UIGameText PopupDescription;
    public UIGameText CardDescription;
    public UIGameText CardLocation;

    public void ShowPhysicalCardInfo(int cardId)
    {
        Card.m_CardID = cardId;
        Card.Refresh();
        CardDefinition cardDefinition = GameCore.CardDatabase.CardDefinition(cardId);
        CardName.m_TextID = cardDefinition.frontFacingName;
        CardName.SetText();
        PopupDescription.text = GameCoreClient.TextDatabase.Text("CardCarousel.AboutThisCard");
        CardDescription.m_TextID = cardDefinition.description;
        CardDescription.SetText();
    }

    public void ShowIngameCardInfo(int cardId)
    {
        Card.m_CardID = cardId;
        Card.Refresh();
        CardDefinition cardDefinition = GameCore.CardDatabase.CardDefinition(cardId);
        CardName.m_TextID = cardDefinition.frontFacingName;
        CardName.SetText();
        PopupDescription.text = GameCoreClient.TextDatabase.Text("CardCarousel.IngameEffect");
        RewardDefinition rewardDefinition = GameCore.RewardsDatabase.Reward(cardDefinition.reward);
        // If no reward definition is found, CardDescription keeps its previous text.
        if (rewardDefinition != null)
        {
            string description = GameCoreClient.TextDatabase.Text(rewardDefinition.m_Description);
            if (rewardDefinition.type == RewardDefinition.Type.Combo)
            {
                Combo combo = GameCore.ComboDatabase.Combo(rewardDefinition.reward);
                if (combo != null)
                {
                    Ability ability = GameCoreClient.AbilityManager.GetAbility(combo.m_AbilityID);
                    if (ability != null) {
                        description += "\n\n";
                        description += ability.m_Description;
                    }
                }
            }
            CardDescription.text = description;
        }
        // Only the in-game variant clears CardLocation.
        CardLocation.text = string.Empty;
    }

    /// <summary>
    /// Once this is inactive, CardCarousel.Update can auto-rotate again.
    /// </summary>
    public void OnClose()
    {
        gameObject.SetActive(false);
    }
}
