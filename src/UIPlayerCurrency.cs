/*
 * Shows the player's amount of one currency with its HUD icon and, on change notifications,
 * animates the number from the shown value to the new one over successive frames. OnEnable
 * subscribes and draws the current amount at once; SetCurrency switches currency and redraws at
 * once; OnDisable unsubscribes and stops any running animation. The start, target and shown
 * amounts are shared between SetCurrencyText, the DoTrickle coroutine and UpdateCurrencyText.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerCurrency : MonoBehaviour
{
    public Text     m_cashText;
    public Image    m_currencyImage;

    [Item]
    public int      m_Currency;

    Sprite  m_currencySprite;

    // Hud Stuff
    bool isTrickling = false;
    /// <summary>
    /// Value last written to the text; -1 means nothing written yet, which makes the next
    /// UpdateCurrencyText write.
    /// </summary>
    int currenctCurrencyAmount = -1;
    int startCurrencyAmount = -1;
    int targetCurrencyAmount = -1;

    public void OnEnable()
    {
        m_currencySprite = null;

        startCurrencyAmount = -1;
        targetCurrencyAmount = -1;
        currenctCurrencyAmount = -1;
        isTrickling = false;

        if (GameCoreClient.UserInventoryClient != null)
        {
            // Setup Hud Cash
            GameCoreClient.UserInventoryClient.AddCurrencyModifiedCallbacks(OnCurrencyModified);

            //Setup Hud Cash Image
            m_currencySprite = GetCurrencySprite();

            SetCurrencyText(false);
        }
    }

    public void Show(bool bFlag)
    {
        UIHelpers.ShowGameObject(gameObject, bFlag);
    }

    public void OnDisable()
    {
        if (GameCoreClient.UserInventoryClient != null)
        {
            GameCoreClient.UserInventoryClient.RemoveCurrencyModifiedCallbacks(OnCurrencyModified);
        }

        StopAllCoroutines();
        isTrickling = false;
    }

    public void OnCurrencyModified()
    {
        SetCurrencyText(true);
    }

    private void SetCurrencyText( bool trickle )
    {
        int currencyamount = GameCoreClient.UserInventoryClient.GetCurrencyAmount(m_Currency);

        if (!trickle)
        {
            UpdateCurrencyText(currencyamount);
        }
        else
        {
            // Trickle
            startCurrencyAmount = currenctCurrencyAmount;
            targetCurrencyAmount = currencyamount;
            if (!isTrickling)
            {
                StartCoroutine(DoTrickle());
            }
        }

    }

    /// <summary>
    /// Example: from 100 to 200 the first frame shows Lerp at t 0.1, which is 110; t then rises by
    /// 0.05 per frame for about 18 frames before the exact target is written.
    /// </summary>
    private IEnumerator DoTrickle()
    {
        isTrickling = true;
        float t = 0.1f;
        while (t < 1.0f)
        {
            float amount = Mathf.Lerp(startCurrencyAmount, targetCurrencyAmount, t);
            UpdateCurrencyText((int)amount);
            yield return null;
            t += 0.05f;
        }
        UpdateCurrencyText(targetCurrencyAmount);
        isTrickling = false;
    }

    private void UpdateCurrencyText(int amount)
    {
        if (currenctCurrencyAmount != amount)
        {
            currenctCurrencyAmount = amount;
            m_cashText.text = amount.ToString();
        }

        // The sprite is assigned only when it is loaded and differs from the current one.
        if (m_currencyImage != null && m_currencySprite != null && m_currencyImage.sprite != m_currencySprite)
        {
            m_currencyImage.sprite = m_currencySprite;
        }
    }

    public void SetCurrency(int currencyID)
    {
        // Resetting to -1 makes the next write happen even if the new currency has the same
        // amount.
        currenctCurrencyAmount = -1;
        m_Currency = currencyID;
        m_currencySprite = GetCurrencySprite();

        SetCurrencyText(false);
    }

    private Sprite GetCurrencySprite()
    {
        // Stays null when there is no image or the ID is not a CurrencyItem.
        Sprite currencysprite = null;
        if (m_currencyImage != null)
        {
            CurrencyItem currencyitem = GameCore.ItemDatabase.GetItem(m_Currency) as CurrencyItem;
            if (currencyitem != null)
            {
                currencysprite = GameCoreClient.GameAssetDatabase.Load<Sprite>(currencyitem.GetHudIcon());
            }
        }
        return currencysprite;
    }
}
