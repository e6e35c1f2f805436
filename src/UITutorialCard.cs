/*
 * Fills a tutorial card from the TutorialDatabase entry for m_CardID each time the card is
 * enabled. PopulateCard sets the title and body through TextDatabase, then shows a subset of
 * RootLinks by bitmask according to the card type. It fills an ability icon, an instantiated
 * prefab, up to four list rows, or a 3D character. Disabling destroys any prefab the card spawned.
 */
using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITutorialCard : MonoBehaviour
{
    public enum RootObjects
    {
        Ability,
        Prefab,
        Description,
        List,
        Character
    }

    /// <summary>
    /// Indexed by RootObjects values, so element order must match the enum: Ability, Prefab,
    /// Description, List, Character.
    /// </summary>
    public GameObject[] RootLinks;

    public UISplineSprite m_AbilityIcon;
    public Text m_TitleText;
    public Text m_DescriptionText;
    public  Image m_CardBottomSprite;

    public UI3DCharacter m_Character;
    public GameObject[] m_ListRoots;
    public Image[] m_ListIcons;
    public Text[] m_ListText;

    
    [TutorialCard]
    public int m_CardID;

    private int m_currentcard;
    private GameObject m_CreatedObject;

    #region generic events

  
    public void OnEnable()
    {
        // Clears the reference before populating, because only a Standard card sets it again. Any
        // earlier prefab was destroyed in OnDisable.
        m_CreatedObject = null;
        PopulateCard();
    }

    public void OnDisable()
    {
        m_currentcard = 0;
        DestroyPrefab();
    }
    #endregion

    public void DestroyPrefab()
    {
        if (m_CreatedObject != null)
        {
            GameObject.Destroy(m_CreatedObject);
            m_CreatedObject = null;

        }
    }

    public void PopulateCard()
    {
        TutorialCardDefinition card = GameCoreClient.TutorialDatabase.Card(m_CardID);
        // An unknown id leaves the card showing whatever it held before.
        if (card == null) return;

        m_currentcard = m_CardID;
        TutorialCardDefinition.Type type = card.type;

        string title = GameCoreClient.TextDatabase.Text(card.title);
        string body = GameCoreClient.TextDatabase.Text(card.description);

        m_TitleText.text = title;
        m_DescriptionText.text = body;

        if (type == TutorialCardDefinition.Type.Ability)
        {
            // Each bit selects a RootLinks index. Example: Ability (0) and Description (2) give 1
            // | 4 = 5.
            int i = (1 << (int)RootObjects.Ability) | (1 << (int)RootObjects.Description);
            UIHelpers.ShowObjects(RootLinks, i);

            m_AbilityIcon.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(card.mainAsset);
            
        }
        else if (type == TutorialCardDefinition.Type.Standard)
        {
            int i = (1 << (int)RootObjects.Prefab) | (1 << (int)RootObjects.Description);
            UIHelpers.ShowObjects(RootLinks, i);

            RectTransform parentrtrans = RootLinks[(int)RootObjects.Prefab].GetComponent<RectTransform>();
            // The prefab is parented under the Prefab root. Its position and size are then set to
            // centre it on that root and fill the root's rect.
            GameObject obj = GameCoreClient.GameAssetDatabase.Instantiate(card.mainAsset, parentrtrans, true) as GameObject;

            if (obj != null)
            {
                RectTransform rtrans = obj.GetComponent<RectTransform>();
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero; 

                rtrans.position = parentrtrans.TransformPoint(parentrtrans.rect.center);
                rtrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parentrtrans.rect.width);
                rtrans.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, parentrtrans.rect.height);

                m_CreatedObject = obj;
            }



        }
        else if (type == TutorialCardDefinition.Type.List)
        {
            int i = (1 << (int)RootObjects.Description) | (1 << (int)RootObjects.List);
            UIHelpers.ShowObjects(RootLinks, i);

            int count = 0;
            if (card.list != null)
            {
                count = card.list.Length;
            }


            // Always walks four rows, so m_ListRoots, m_ListIcons and m_ListText each need at
            // least four entries. A list longer than four shows only its first four items.
            for (int j = 0; j < 4; j++)
            {
                if (j >= count)
                {
                    UIHelpers.ShowGameObject(m_ListRoots[j], false);
                }
                else
                {
                    UIHelpers.ShowGameObject(m_ListRoots[j], true);

                    m_ListIcons[j].sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(card.list[j].icon);
                    m_ListText[j].text = GameCoreClient.TextDatabase.Text(card.list[j].description);
                }
            }

        }
        else if (type == TutorialCardDefinition.Type.Character)
        {
            // The character's animation, camera and database id are set before Refresh so that
            // Refresh uses them.
            m_Character.m_anim = card.characteranim;
            m_Character.cam = card.charactercamera;
            m_Character.CharacterDatabaseID = card.characterid;


            int i = (1 << (int)RootObjects.Character) | (1 << (int)RootObjects.Description);
            UIHelpers.ShowObjects(RootLinks, i);

            m_Character.Refresh();

        }

    }
    
}
