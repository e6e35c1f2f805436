/*
 * Builds the face of a 3D card from its definition in the card database. Refresh clears two
 * bitmasks of type roots, looks up the card for m_CardID and runs each setter in turn. Each setter
 * writes text, tints, icons and corners, and sets bits in those masks. The masks are applied only
 * at the end of Refresh, so flags added by ShowElementIcons and ShowCorners take effect together
 * with the type flags. Ownership is kept apart from the card data and only switches the dimmer
 * overlay.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI3DCard : MonoBehaviour
{
    /// <summary>
    /// Card database key; 0 means no card, and Refresh then stops after clearing the masks.
    /// </summary>
    [Card]
    public int m_CardID;

    public GameObject m_CrossComboUnderlay;
    public UITintElements m_CardTopTinter;
    public UITintElements m_CardBottomTinter;
    public UITintElements m_CornersTinter;
    /// <summary>
    /// Every name banner gets the bottom tint from SetCardTints.
    /// </summary>
    public UITintElements[] m_NameBannerTinters;

    public Text[] m_CornersText;
    public GameObject[] m_CornerShapes;
    public GameObject[] m_CornerRoots;

    public Text m_WeightText;
    public Text m_HealthText;

    public GameObject[] m_PrimaryCardTypeRoots;
    public GameObject[] m_SecondaryCardTypeRoots;

    public UICardText m_DescriptionText;
    public Text[] m_CardNameText;
    public Image m_CardImage;

    public GameObject[] m_ElementsOdd;
    public Image[] m_ElementImagesOdd;

    public GameObject[] m_ElementsEven;
    public Image[] m_ElementImagesEven;

    public Image m_EquipmentImage;
    public Image m_EquipmentSurround;

    public GameObject[] m_HeroStatGlows;
    public Image[] m_HeroStatImages;
    public Image[] m_HeroStatSurrounds;

    public GameObject m_DimmerObject;

    /// <summary>
    /// Surround colour for ordinary hero and equipment stats; each RGB channel is 118/255.
    /// </summary>
    public static Color m_StatBasicCol = new Color(118.0f / 255.0f, 118.0f / 255.0f, 118.0f / 255.0f);
    /// <summary>
    /// Surround colour for premium stats; for hero cards a premium stat also lights its glow.
    /// </summary>
    public static Color m_StatPremiumCol = new Color(255.0f / 255.0f, 199.0f / 255.0f, 0.0f, 255.0f);

    /// <summary>
    /// Each value is a bit position in m_PrimaryRootFlags, and the roots are passed to ShowObjects
    /// in this order.
    /// </summary>
    public enum PrimaryRoots
    {
        Attack,
        Defend,
        Buff,
        Hero,
        Equipment,
        ComboBuf,
        ComboAttack,
        ComboDefend
    }

    /// <summary>
    /// Each value is a bit position in m_SecondaryRootFlags; one card can set several bits at once.
    /// </summary>
    public enum SecondaryRoots
    {
        Combo,
        Action,
        Rotation,
        Elements,
        AttackIcons,
        DefendIcons,
        Hero,
        Equipment
    }

    private Element[] _elements = new Element[4];

    /// <summary>
    /// Bitmasks rebuilt on every Refresh: zeroed at its start, ORed by the setters, and handed to
    /// ShowObjects at its end.
    /// </summary>
    private int m_PrimaryRootFlags = 0;
    private int m_SecondaryRootFlags = 0;

    bool owned = false;


    public void OnEnable()
    {
        GameCoreClient.InputHub.IsTouchOverUI();

        Refresh();
    }

    /// <summary>
    /// The dimmer is shown only for cards the player does not own.
    /// </summary>
    public void SetOwnership(bool bOwned)
    {
        owned = bOwned;
        UIHelpers.ShowGameObject(m_DimmerObject, !owned);
    }

    public bool IsCardOwned()
    {
        return owned;
    }

    /// <summary>
    /// The masks are cleared before the early return, but ShowObjects is not called on that path,
    /// so the roots keep whatever visibility they had.
    /// </summary>
    public void Refresh()
    {
        m_PrimaryRootFlags = 0;
        m_SecondaryRootFlags = 0;

        if (m_CardID == 0)
        {
            return;
        }

        CardDefinition card = GameCore.CardDatabase.CardDefinition(m_CardID);

        if (card != null)
        {
            SetCardName(card.frontFacingName);
            SetCardDescription(card.description);

            // SetSecondaryRootFlags must run before ShowElementIcons and ShowCorners, and both run
            // before the ShowObjects calls below; the later methods OR the Elements and Rotation
            // bits into the same mask.
            SetCardTints(card);
            SetPrimaryRootFlags(card);
            SetSecondaryRootFlags(card);

            SetWeightAndHealthText(card);

            ShowElementIcons(card);
            ShowEquipmentIcons(card);
            ShowHeroStats(card);
            ShowCorners(card);

            m_CardImage.sprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(card.asset);

            UIHelpers.ShowObjects(m_PrimaryCardTypeRoots, m_PrimaryRootFlags);
            UIHelpers.ShowObjects(m_SecondaryCardTypeRoots, m_SecondaryRootFlags);
        }
    }

    /// <summary>
    /// Only hero cards are handled. Each of the three stats gets an element icon and a surround
    /// colour, and each premium stat lights the glow for its slot. Example: stats 0 and 2 premium
    /// gives flags 0b101 = 5.
    /// </summary>
    public void ShowHeroStats(CardDefinition card)
    {
        if (card.type == CardDefinition.Type.Hero)
        {
            int flags = 0;

            for (int i = 0; i < 3; ++i)
            {
                m_HeroStatImages[i].sprite = UIHelpers.GetElementIcon((Element)card.Stat(i));

                Color col = UI3DCard.m_StatBasicCol;

                if (card.IsPremiumStat(i))
                {
                    col = UI3DCard.m_StatPremiumCol;
                    flags = flags | (1 << i);
                }

                m_HeroStatSurrounds[i].color = col;
            }

            UIHelpers.ShowObjects(m_HeroStatGlows, flags);
        }
    }

    /// <summary>
    /// Only equipment cards are handled. The icon and surround come from stat index 0, because the
    /// index passed is flags, which is 0.
    /// </summary>
    public void ShowEquipmentIcons(CardDefinition card)
    {
        if (card.type == CardDefinition.Type.Equipment)
        {
            int flags = 0;

            m_EquipmentImage.sprite = UIHelpers.GetElementIcon((Element)card.Stat(flags));

            Color col = UI3DCard.m_StatBasicCol;

            if (card.IsPremiumStat(flags))
            {
                col = UI3DCard.m_StatPremiumCol;
            }

            m_EquipmentSurround.color = col;
        }
    }

    public void SetWeightAndHealthText(CardDefinition card)
    {
        m_HealthText.text = card.health.ToString();
        m_WeightText.text = card.weight.ToString();
    }

    /// <summary>
    /// An element colour takes precedence over order colours. With no element, top comes from
    /// order1, or stays grey if order1 is unset. bottom starts equal to top, and order2 replaces it
    /// and turns on the cross-combo underlay. Example: only order2 set gives a grey top, an order2
    /// bottom and the underlay shown.
    /// </summary>
    public void SetCardTints(CardDefinition card)
    {
        bool crossCombo = false;
        Color top = Color.grey;
        Color bottom = Color.grey;

        if (card.element != Element.None)
        {
            top = UIHelpers.GetElementColor(card.element);
            bottom = top;
        }
        else if ((card.order1 != Order.None) || (card.order2 != Order.None))
        {
            if (card.order1 != Order.None)
                top = UIHelpers.GetOrderColor(card.order1);
            bottom = top;

            if (card.order2 != Order.None)
            {
                bottom = UIHelpers.GetOrderColor(card.order2);
                crossCombo = true;
            }
        }

        UIHelpers.ShowGameObject(m_CrossComboUnderlay, crossCombo);

        m_CardTopTinter.SetColor(top);
        m_CardBottomTinter.SetColor(bottom);
        m_CornersTinter.SetColor(top);

        for (int i = 0; i < m_NameBannerTinters.Length; ++i)
        {
            m_NameBannerTinters[i].SetColor(bottom);
        }

    }

    /// <summary>
    /// Sets one bit per card type and ORs into the mask, so it depends on Refresh zeroing the mask
    /// first. Types not listed here leave the mask unchanged.
    /// </summary>
    public void SetPrimaryRootFlags(CardDefinition card)
    {
        switch (card.type)
        {
            case CardDefinition.Type.Attack:
                m_PrimaryRootFlags |= (0x01 << (int)UI3DCard.PrimaryRoots.Attack);
                break;
            case CardDefinition.Type.Buff:
                m_PrimaryRootFlags |= (0x01 << (int)UI3DCard.PrimaryRoots.Buff);
                break;
            case CardDefinition.Type.ComboAtt:
                m_PrimaryRootFlags |= (0x01 << (int)UI3DCard.PrimaryRoots.ComboAttack);
                break;
            case CardDefinition.Type.ComboBuf:
                m_PrimaryRootFlags |= (0x01 << (int)UI3DCard.PrimaryRoots.ComboBuf);
                break;
            case CardDefinition.Type.ComboDef:
                m_PrimaryRootFlags |= (0x01 << (int)UI3DCard.PrimaryRoots.ComboDefend);
                break;
            case CardDefinition.Type.Defend:
                m_PrimaryRootFlags |= (0x01 << (int)UI3DCard.PrimaryRoots.Defend);
                break;
            case CardDefinition.Type.Equipment:
                m_PrimaryRootFlags |= (0x01 << (int)UI3DCard.PrimaryRoots.Equipment);
                break;
            case CardDefinition.Type.Hero:
                m_PrimaryRootFlags |= (0x01 << (int)UI3DCard.PrimaryRoots.Hero);
                break;
        }
    }

    /// <summary>
    /// The tests are not exclusive. Attack sets Action and AttackIcons, ComboAtt sets Combo and
    /// AttackIcons, and Buff sets only Action.
    /// </summary>
    public void SetSecondaryRootFlags(CardDefinition card)
    {
        if ((card.type == CardDefinition.Type.ComboAtt) ||
            (card.type == CardDefinition.Type.ComboBuf) ||
            (card.type == CardDefinition.Type.ComboDef))
        {
            m_SecondaryRootFlags |= (0x01 << (int)UI3DCard.SecondaryRoots.Combo);
        }

        if (card.type == CardDefinition.Type.Equipment)
        {
            m_SecondaryRootFlags |= (0x01 << (int)UI3DCard.SecondaryRoots.Equipment);
        }

        if (card.type == CardDefinition.Type.Hero)
        {
            m_SecondaryRootFlags |= (0x01 << (int)UI3DCard.SecondaryRoots.Hero);
        }

        if ((card.type == CardDefinition.Type.Attack) ||
            (card.type == CardDefinition.Type.Defend) ||
            (card.type == CardDefinition.Type.Buff))
        {
            m_SecondaryRootFlags |= (0x01 << (int)UI3DCard.SecondaryRoots.Action);
        }

        if ((card.type == CardDefinition.Type.Attack) ||
            (card.type == CardDefinition.Type.ComboAtt))
        {
            m_SecondaryRootFlags |= (0x01 << (int)UI3DCard.SecondaryRoots.AttackIcons);

        }

        if ((card.type == CardDefinition.Type.Defend) ||
            (card.type == CardDefinition.Type.ComboDef))
        {
            m_SecondaryRootFlags |= (0x01 << (int)UI3DCard.SecondaryRoots.DefendIcons);
        }
    }

    public void SetCardDescription(int textid)
    {
        string cardDescriptionText = GameCoreClient.TextDatabase.Text(textid);

        // Every uppercase X in the description is swapped for another glyph before display; this
        // swap does not touch the corner labels, which are written directly.
        cardDescriptionText = cardDescriptionText.Replace("X", "Ɂ");

        if (m_DescriptionText != null)
        {
            m_DescriptionText.SetText(cardDescriptionText);
        }
    }

    public void SetCardName(int textid)
    {
        string cardNameText = GameCoreClient.TextDatabase.Text(textid);

        for (int i = 0; i < m_CardNameText.Length; ++i)
        {
            m_CardNameText[i].text = cardNameText;
        }
    }

    /// <summary>
    /// Shows two plain order icons in even slots 1 and 2; evenFlags 6 is 0b0110, which selects
    /// those two slots. The odd row is hidden with a 0 mask.
    /// </summary>
    public void ShowOrders(Order order1, Order order2)
    {
        int oddFlags = 0;
        int evenFlags = 0;

        m_SecondaryRootFlags |= (0x01 << (int)UI3DCard.SecondaryRoots.Elements);

        m_ElementImagesEven[1].sprite = UIHelpers.GetPlainOrderIcon(order1);
        m_ElementImagesEven[2].sprite = UIHelpers.GetPlainOrderIcon(order2);

        evenFlags = 6;

        UIHelpers.ShowObjects(m_ElementsOdd, oddFlags);
        UIHelpers.ShowObjects(m_ElementsEven, evenFlags);
    }

    /// <summary>
    /// Counts the non-None inputs and picks a row by parity. Odd counts use the odd row and even
    /// counts use the even row, so the icons stay centred. 1 → odd slot 1 (0x02), 2 → even slots
    /// 1–2 (0x06), 3 → odd slots 0–2 (0x07), 4 → even slots 0–3 (0x0f). Icons are taken from e1..e4
    /// in argument order.
    /// </summary>
    public void ShowElements(Element e1, Element e2, Element e3, Element e4)
    {
        int evenFlags = 0;
        int oddFlags = 0;
        int elements = 0;

        _elements[0] = _elements[1] = _elements[2] = _elements[3] = Element.None;

        if (e1 != Element.None) _elements[elements++] = e1;
        if (e2 != Element.None) _elements[elements++] = e2;
        if (e3 != Element.None) _elements[elements++] = e3;
        if (e4 != Element.None) _elements[elements++] = e4;

        // With zero elements, neither row's visibility is touched and the Elements bit stays
        // clear.
        if (elements > 0)
        {
            m_SecondaryRootFlags |= (0x01 << (int)UI3DCard.SecondaryRoots.Elements);

            if (elements == 1)
            {
                oddFlags = 0x02;
                m_ElementImagesOdd[1].sprite = UIHelpers.GetElementIcon(e1);
            }
            else if (elements == 2)
            {
                evenFlags = 0x06;
                m_ElementImagesEven[1].sprite = UIHelpers.GetElementIcon(e1);
                m_ElementImagesEven[2].sprite = UIHelpers.GetElementIcon(e2);
            }
            else if (elements == 3)
            {
                oddFlags = 0x07;
                m_ElementImagesOdd[0].sprite = UIHelpers.GetElementIcon(e1);
                m_ElementImagesOdd[1].sprite = UIHelpers.GetElementIcon(e2);
                m_ElementImagesOdd[2].sprite = UIHelpers.GetElementIcon(e3);
            }
            else if (elements == 4)
            {
                evenFlags = 0x0f;
                m_ElementImagesEven[0].sprite = UIHelpers.GetElementIcon(e1);
                m_ElementImagesEven[1].sprite = UIHelpers.GetElementIcon(e2);
                m_ElementImagesEven[2].sprite = UIHelpers.GetElementIcon(e3);
                m_ElementImagesEven[3].sprite = UIHelpers.GetElementIcon(e4);
            }

            UIHelpers.ShowObjects(m_ElementsOdd, oddFlags);
            UIHelpers.ShowObjects(m_ElementsEven, evenFlags);
        }
    }

    /// <summary>
    /// Returns None for indexes at or beyond CostInCards, so callers can always ask for four slots
    /// without going past the cost.
    /// </summary>
    private Element CostAsElementSafe(CardDefinition card, int index)
    {
        if (index < card.CostInCards)
        {
            return card.CostAsElement(index);
        }

        return Element.None;
    }

    /// <summary>
    /// When there is a cost and both orders are set, order icons are shown instead of cost
    /// elements. With no cost, the card's own element becomes a single icon. If neither applies,
    /// nothing is drawn or flagged.
    /// </summary>
    public void ShowElementIcons(CardDefinition card)
    {
        if (card.HasCost)
        {
            if (card.order1 != Order.None && card.order2 != Order.None)
            {
                ShowOrders(card.order1, card.order2);
            }
            else
            {
                Element e1 = CostAsElementSafe(card, 0);
                Element e2 = CostAsElementSafe(card, 1);
                Element e3 = CostAsElementSafe(card, 2);
                Element e4 = CostAsElementSafe(card, 3);

                ShowElements(e1, e2, e3, e4);
            }
        }
        else if (card.element != Element.None)
        {
            ShowElements(card.element, Element.None, Element.None, Element.None);
        }
    }

    /// <summary>
    /// A null corners set leaves the Rotation root unflagged and returns. Otherwise each of the
    /// four corners that isn't Null gets its text root shown and a label: "X", a blank, or its
    /// number.
    /// </summary>
    public void ShowCorners(CardDefinition card)
    {
        if (card.corners == null)
            return;

        m_SecondaryRootFlags |= (0x01 << (int)UI3DCard.SecondaryRoots.Rotation);

        int cornerindices = 0;
        int cornertextflags = 0;

        for (int i = 0; i < 4; ++i)
        {
            byte index = card.corners[i];

            if (index != CardDefinition.Corners.Null)
            {
                cornertextflags |= (0x01 << i);

                if (index == CardDefinition.Corners.ShowX)
                {
                    m_CornersText[i].text = "X";
                }
                else if (index == CardDefinition.Corners.ShowEmpty)
                {
                    m_CornersText[i].text = " ";
                }
                else
                {
                    m_CornersText[i].text = index.ToString();
                }

                // The shift binds as 1 << (i + 4), so auto-rotating shapes use the upper four
                // entries of m_CornerShapes. Example: corner 2 auto-rotating sets bit 6 (0x40);
                // when fixed, it sets bit 2 (0x04). A ShowX corner always uses the auto-rotating
                // shape.
                if (card.corners.autoRotate || (index == CardDefinition.Corners.ShowX))
                {
                    // Turn on the auto rotates
                    cornerindices |= (0x01 << i + 4);
                }
                else
                {
                    // Turn on the non-auto rotates
                    cornerindices |= (0x01 << i);
                }
            }
        }

        UIHelpers.ShowObjects(m_CornerRoots, cornertextflags);
        UIHelpers.ShowObjects(m_CornerShapes, cornerindices);
    }
}
