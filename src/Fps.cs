/*
 * Shows a smoothed frame rate and frame time in a Text, followed by any timings queued through
 * ShowTime since the last frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class Fps : MonoBehaviour
{
	private Text m_text;
    private float m_deltaTime = 0.0f;


    void Start()
    {
	    m_text = GetComponent<Text>();
    }

	void Update()
	{
		// Exponential moving average: each frame moves the value 10% of the way toward the latest
		// delta.
		m_deltaTime += (Time.deltaTime - m_deltaTime) * 0.1f;
		float msec = m_deltaTime * 1000.0f;
		float fps = 1.0f / m_deltaTime;
		string text = string.Format("{0:0.} fps\n{1:0.0} ms", fps, msec);

	    if (m_timeString != null)
	    {
		    text += m_timeString;
			m_timeString = null;
	    }

		m_text.text = text;
    }

	/// <summary>
	/// Timing lines shared by all instances; the next Update shows them once and then clears them.
	/// </summary>
	static string m_timeString = null;
	public static void	ShowTime(string name, float msec)
	{
		string text2 = string.Format("\n{0}: {1:0.0} ms", name, msec);
		if (m_timeString == null)
		{
			m_timeString = text2;
		}
		else
		{
			m_timeString += text2;
		}
	}

}
