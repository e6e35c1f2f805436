/*
 * Fills one dungeon's row: it writes the map's name and adds a currency slot for each reward token
 * of that map to the caller's toggle group. Created slots are not tracked here; they live as
 * children of m_contentroot.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPopulateDungeonCurrencies : MonoBehaviour
{
    public GameObject m_currencyslotprefab;
    public Transform m_contentroot;
    public Text m_DungeonName;

    public void CreateCurrencyPrefabs( int mapID , ToggleGroup togglegroup )
    {
        MapDefinition mapdef = GameCore.MapDatabase.GetMapDefinition(mapID);
        m_DungeonName.text = GameCoreClient.TextDatabase.Text(mapdef.playerFacingName);

        // A null array adds no slots and leaves only the name.
        int[] currencies = UIHelpers.GetAllDungeonRewardTokens(mapID);
        if (currencies != null)
        {
            int numcurrencies = currencies.Length;
            for (int i = 0; i < numcurrencies; ++i)
            {
                GameObject go = Instantiate(m_currencyslotprefab);
                UICurrencySlot currencyslot = go.GetComponent<UICurrencySlot>();
                currencyslot.SetToggleGroup(togglegroup);
                currencyslot.m_CurrencyID = currencies[i];

                go.transform.SetParent(m_contentroot);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.SetActive(true);
            }
        }
    }
}
