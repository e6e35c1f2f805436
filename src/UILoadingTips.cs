/*
 * Cycles localized loading tips. On enable the tip ids are shuffled in place and one tip is shown,
 * and Update switches to the next tip each time the timer passes m_TipDuration.
 */
using UnityEngine;
using UnityEngine.UI;

using Framework;

public class UILoadingTips : MonoBehaviour
{
    public float m_TipDuration = 5f;	// 5 seconds per tip

    [Text]
    public int[] m_tips;

    public Text m_text;

    private float m_timer;
    private int tipindex;

    public void OnEnable()
    {
        tipindex = 0;

        ShuffleArray<int>(m_tips);

        SetTip();
    }

    private void Update()
    {
        m_timer += Time.deltaTime;
        if (m_timer > m_TipDuration)
        {
            SetTip();
        }
    }

    public void SetTip()
    {
        // The index moves forward before display and wraps after the last tip, so with three tips
        // the indices shown run 1, 2, 0, 1 and so on.
        tipindex++;

        if (tipindex > m_tips.Length - 1)
        {
            tipindex = 0;
        }

        m_text.text = GameCoreClient.TextDatabase.Text(m_tips[tipindex]);
        
        m_timer = 0f;

    }

    // Fisher-Yates shuffle in place
    public static void ShuffleArray<T>(T[] arr1)
    {
        for (int i = arr1.Length - 1; i > 0; i--)
        {
            int swapIndex = Random.Range(0, i + 1);
            T temp = arr1[i];
            arr1[i] = arr1[swapIndex];
            arr1[swapIndex] = temp;
        }
    }
}
