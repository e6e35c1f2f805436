/*
 * Fills a content root with one slot per currency of m_CurrencyType, all joined to one toggle
 * group, building the slots on enable and destroying them on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPopulateCurrencies : MonoBehaviour 
{
    public GameObject m_currencyslotprefab;
    public Transform m_contentroot;
    public CurrencyItem.Type m_CurrencyType;
    public ToggleGroup m_togglegroup;

    UICurrencySlot[] m_currencyobjects;

    // Use this for initialization
    public void OnEnable()
    {
        CreateCurrencyPrefabs();
    }

    public void OnDisable()
    {
        DestroyCurrencyPrefabs();
    }

    public void CreateCurrencyPrefabs( )
    {
        int[] currencies = UIHelpers.GetCurrencies(m_CurrencyType);

        // Old slots are destroyed first, so repeated calls do not stack rows.
        DestroyCurrencyPrefabs();
        if (currencies != null)
        {
            int numcurrencies = currencies.Length;
            m_currencyobjects = new UICurrencySlot[numcurrencies];
            for (int i = 0; i < numcurrencies; ++i)
            {
                GameObject go = Instantiate(m_currencyslotprefab);
                UICurrencySlot currencyslot = go.GetComponent<UICurrencySlot>();
                currencyslot.SetToggleGroup(m_togglegroup);
                currencyslot.m_CurrencyID = currencies[i];

                go.transform.SetParent(m_contentroot);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.SetActive(true);

                m_currencyobjects[i] = currencyslot;
            }
        }
    }

    public void DestroyCurrencyPrefabs()
    {
        if (m_currencyobjects != null)
        {
            for (var i = 0; i < m_currencyobjects.Length; ++i)
            {
                // Hidden first because Destroy takes effect at the end of the frame; hiding takes
                // it out of view at once.
                UIHelpers.ShowGameObject(m_currencyobjects[i].gameObject, false);
                Destroy(m_currencyobjects[i].gameObject);                
            }

            m_currencyobjects = null;
        }
    }
}
