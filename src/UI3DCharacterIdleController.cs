/*
 * Plays a random extra idle animation on the UI3DCharacter on the same object each time a
 * countdown expires. The countdown value is stored on the character rather than here, so the
 * character's SetupAnimation can reset it. Each time the countdown runs out, it is drawn again
 * between m_mintime and m_maxtime.
 */
using UnityEngine;

public class UI3DCharacterIdleController : MonoBehaviour {

    UI3DCharacter m_character;

    static string[] m_anims = {"IdleExtra01", "IdleExtra02" };

    public float m_mintime = 10;
    public float m_maxtime = 25;

	// Use this for initialization
	void Start () {
        m_character = gameObject.GetComponent<UI3DCharacter>();
        m_character.SetIdleExtraTimer(Random.Range(m_mintime, m_maxtime));
	}

    // Update is called once per frame
    void Update()
    {
        float offset = m_character.GetIdleExtraTimer();
        offset -= Time.deltaTime;
        if (offset <= 0)
        {
            // The integer overload of Random.Range excludes its upper bound, so this yields 0 or
            // 1, which is an index into m_anims.
            int randomiseanim = Random.Range(0, 2);
            if (randomiseanim < 2)
            {
                offset = Random.Range(m_mintime, m_maxtime);  
                m_character.PlayAnim(m_anims[randomiseanim], 0.1f);
            }
            else
            {
                offset = Random.Range(1f, 3f);
            }
        }
        m_character.SetIdleExtraTimer(offset);
    }
}
