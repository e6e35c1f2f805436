/*
 * Builds one row per dungeon map, each filled by UIPopulateDungeonCurrencies, with every token
 * slot in a single toggle group so at most one is on across all dungeons. Rows are rebuilt on
 * enable and destroyed on disable.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIPopulateDungeonMaps : MonoBehaviour
{
    public GameObject m_dungeonslotprefab;
    public Transform m_contentroot;
    public ToggleGroup m_togglegroup;

    UIPopulateDungeonCurrencies[] m_dungeonslotobjects;

    // Use this for initialization
    public void OnEnable()
    {
        CreateDungeonSlotPrefabs();
    }

    public void OnDisable()
    {
        DestroyDungeonSlotPrefabs();
    }

    public void CreateDungeonSlotPrefabs()
    {
        List<int> dungeonMaps = new List<int>();
        // Map IDs are appended to the passed list.
        GameCore.MapDatabase.GetDungeonMaps(dungeonMaps);

        DestroyDungeonSlotPrefabs();

        if (dungeonMaps != null)
        {
            int numdungeonmaps = dungeonMaps.Count;
            m_dungeonslotobjects = new UIPopulateDungeonCurrencies[numdungeonmaps];
            for (int i = 0; i < numdungeonmaps; ++i)
            {
                GameObject go = Instantiate(m_dungeonslotprefab);
                UIPopulateDungeonCurrencies dungeonslotwidget = go.GetComponent<UIPopulateDungeonCurrencies>();
                // The row fills its own slots before it is reparented here.
                dungeonslotwidget.CreateCurrencyPrefabs(dungeonMaps[i], m_togglegroup);

                go.transform.SetParent(m_contentroot);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;

                int[] currencies = UIHelpers.GetAllDungeonRewardTokens(dungeonMaps[i]);
                // Only rows with at least one reward token are activated; the others keep the
                // instance's own active state.
                if (currencies.Length > 0)
                {
                    go.SetActive(true);
                }
                m_dungeonslotobjects[i] = dungeonslotwidget;
            }
        }
    }

    public void DestroyDungeonSlotPrefabs()
    {
        if (m_dungeonslotobjects != null)
        {
            for (var i = 0; i < m_dungeonslotobjects.Length; ++i)
            {
                // Hidden first because Destroy takes effect at the end of the frame.
                UIHelpers.ShowGameObject(m_dungeonslotobjects[i].gameObject, false);
                Destroy(m_dungeonslotobjects[i].gameObject);
            }

            m_dungeonslotobjects = null;
        }
    }
}
