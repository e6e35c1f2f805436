/*
 * Shows a line of area text, fades its alpha along a curve over lifetime seconds, then hides the
 * object; SetZoneAreaText restarts the timer on each call.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIAreaText : MonoBehaviour {


    public Text m_textobj;

    private float m_time = 0;
    public float lifetime = 2f;

	public AnimationCurve m_AlphaCurve = new AnimationCurve( new Keyframe(0.0f,1.0f), new Keyframe(1.0f,1.0f));


#pragma warning disable 108, 114
	public void OnEnable () {
		m_time = 0.0f;
    }

    // Update is called once per frame
   	private void Update () 
	{
		if( m_time > lifetime)
		{
			UIHelpers.ShowGameObject(this.gameObject, false);
		}
		else
		{
			Color c = m_textobj.color;
			// Elapsed time is mapped to curve time; with lifetime 2, one second in gives 0.5.
			float t = UIHelpers.Remap( m_time, 0f, lifetime, 0f, 1f);
			t = Mathf.Clamp01( t);
			c.a = m_AlphaCurve.Evaluate(t);
			m_textobj.color = c;
			m_time += Time.deltaTime;
		}
	}
#pragma warning restore 108, 114
    public void SetZoneAreaText(string text)
    {
        m_textobj.text = text;
        m_time = 0f;
        UIHelpers.ShowGameObject(this.gameObject, true);
    }
}
