/*
 * Holds text, asset and map ids for a minigame entry. On enable, only the name is looked up and
 * written to its label, and the entry's toggle is exposed through GetToggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMinigameEntry : MonoBehaviour
{
    [Text]
    public int m_MinigameName;
    [Text]
    public int m_MinigameDesciption;
    [GameAsset]
    public int m_MinigameImage;
    [Map]
    public int m_MinigameMap;

    public Text			m_MinigameNameText;
    public Toggle		m_Toggle;

    public void OnEnable()
    {
        m_MinigameNameText.text = GameCoreClient.TextDatabase.Text(m_MinigameName);
    }

    public Toggle GetToggle()
    {
        return m_Toggle;
    }
}
