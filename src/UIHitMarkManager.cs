/*
 * Spawns floating hit-mark prefabs under this object through a static entry point that uses the
 * last-started instance; calls are silently dropped when no instance exists.
 */
using UnityEngine;

public class UIHitMarkManager : MonoBehaviour
{
	public enum HitmarkType
	{
		EnemyNormal = 0,
		EnemyCritical = 1,
		PlayerNormal = 2,
		PlayerCritical = 3,
		Heal = 4,
		XP = 5,
	};

	public GameObject[] m_HitmarkPrefabs; //< we instanitate copies of the prefabs at runtime
	private static UIHitMarkManager m_instance = null;
	
	
	// Use this for initialization
	void Start ()
	{
		m_instance = this;
	}

	public void _Create(Vector3 pos, Vector3 direction, HitmarkType type, float lifetime, int damage, string _Text = null)
	{
		int hitMarkType = (int)type;

		// The enum value indexes m_HitmarkPrefabs, so the array must list prefabs in enum order,
		// with at least six entries for XP (5).
		GameObject hitmark = Instantiate(m_HitmarkPrefabs[hitMarkType]);

		if( hitmark != null )
		{
			hitmark.transform.SetParent(gameObject.transform);
			// Set after parenting, so pos is a world position.
			hitmark.transform.position = pos;

			UIHitmark hitmarkcomp = hitmark.GetComponent<UIHitmark>();

			if( hitmarkcomp != null )
			{
				hitmarkcomp.Init(type, direction, lifetime, damage, _Text);
			}
		}
	}

	public static void CreateHitMark(Vector3 pos, Vector3 direction, HitmarkType type, float lifetime, int damage, string _Text = null)
	{
		if( m_instance != null )
		{
			m_instance._Create(pos, direction, type, lifetime, damage, _Text);
		}
	}
}
