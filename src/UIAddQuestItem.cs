/*
 * Adds a new copy of a prefab under a chosen parent each time AddNewQuestItem runs, and does
 * nothing unless both the prefab and the parent are set.
 */
using UnityEngine;

public class UIAddQuestItem : MonoBehaviour
{

    public Transform m_PrefabToUse;
    private Transform m_GameObject;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {


    }
    public GameObject m_ParentObject;

	public void AddNewQuestItem()
    {
        if (m_PrefabToUse !=null && m_ParentObject != null)
        {
            // Only the latest copy is kept in m_GameObject.
            m_GameObject = (Transform)GameObject.Instantiate(m_PrefabToUse);
            m_GameObject.transform.SetParent(m_ParentObject.transform);
            m_GameObject.transform.localScale = Vector3.one;
        }



    }

}
