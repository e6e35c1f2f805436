/*
 * Moves each configured HUD graphics holder between a default slot and an alternate slot, then
 * tells the gathered UIFlipHUDElements components to flip. Start gathers those components once. It
 * takes the one on the holder itself, or, when the holder has none, every one in its children,
 * inactive ones included. SwitchHUD reparents every holder before calling FlipElements on each
 * gathered component.
 */
using UnityEngine;

using System.Collections.Generic;

public class UISwitchHUDElements : MonoBehaviour
{
    [System.Serializable]
    public class menuItemsClass
    {
        public GameObject m_HUDGraphicsHolder;
        public GameObject m_HUDDefaultSlot;
        public GameObject m_HUDAltSlot;
    }
    public  menuItemsClass[] m_MenuItems;
    List<UIFlipHUDElements> m_FlipElementObjects = new List<UIFlipHUDElements>();

    public void Start()
    {
        for (int i = 0; i < m_MenuItems.Length; i++)
        {
            // When the holder itself has the component, its children are not searched.
            UIFlipHUDElements FlipObject = m_MenuItems[i].m_HUDGraphicsHolder.GetComponent<UIFlipHUDElements>();

            if(FlipObject != null)
            {
                m_FlipElementObjects.Add(FlipObject);
            }
            else
            {
                UIFlipHUDElements[] FlipObject2 = m_MenuItems[i].m_HUDGraphicsHolder.GetComponentsInChildren<UIFlipHUDElements>(true);

                if(FlipObject2 != null)
                {
                    for(int j=0; j<FlipObject2.Length; ++j)
                    {
                        m_FlipElementObjects.Add(FlipObject2[j]);
                    }
                }
            }
        }        
    }

    public void SwitchHUD(bool side)
    {
        for (int i = 0; i < m_MenuItems.Length; i++)
        {
            //If bool is true (right) set to alt slot, if bool is false, set back to default slot (left).
            if (side)
            {
                // Passing false for worldPositionStays keeps the holder's local position, rotation
                // and scale, so it sits in the new slot as it did in the old one.
                m_MenuItems[i].m_HUDGraphicsHolder.transform.SetParent(m_MenuItems[i].m_HUDAltSlot.transform, false);
            }
            else
            {
                m_MenuItems[i].m_HUDGraphicsHolder.transform.SetParent(m_MenuItems[i].m_HUDDefaultSlot.transform, false);
            }
        }

        // The flip runs once per SwitchHUD call, whichever side was passed.
        for(int i=0; i<m_FlipElementObjects.Count; ++i)
        {
            m_FlipElementObjects[i].FlipElements();
        }
    }
}
