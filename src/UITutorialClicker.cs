/*
 * Relays a click on this object to m_ButtonToClick and, when m_bClickThrough is set, to the
 * raycast hit at m_ClickIndex under the pointer, so a click can pass through to what lies beneath.
 * TestDialog shows the m_dialogdata entry at a given index as a dialog without background. Entries
 * marked endTutorial get a callback that switches the tutorial off and calls _ShowMainMenu(false).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UITutorialClicker : MonoBehaviour, IPointerClickHandler
{
    public GameObject m_ButtonToClick;
    public bool m_bClickThrough;

    /// <summary>
    /// RaycastAll orders hits from the topmost down, so the default of 1 skips the top hit and
    /// takes the one beneath it.
    /// </summary>
    public int m_ClickIndex = 1;
    List<RaycastResult> m_RaycastResults = new List<RaycastResult>();

    public void OnPointerClick(PointerEventData eventData)
    {
        if (m_ButtonToClick != null)
        {
            ExecuteEvents.Execute<IPointerClickHandler>(m_ButtonToClick, eventData, ExecuteEvents.pointerClickHandler);
        }

        if (m_bClickThrough == true)
        {
            m_RaycastResults.Clear();
            EventSystem.current.RaycastAll(eventData, m_RaycastResults);
            if (m_RaycastResults.Count > m_ClickIndex)
            {

                Debug.Log(m_RaycastResults[m_ClickIndex].gameObject.name);
                // The forwarded click carries a new PointerEventData, not the original event's
                // position or button.
                ExecuteEvents.Execute<IPointerClickHandler>(m_RaycastResults[m_ClickIndex].gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            }
        }   
    }

    public dialogs[] m_dialogdata;

    [Serializable]
    public class dialogs
    {
        public UIPopupDialog.DialogMode mode;
        public string heading;
        public string message;
        public bool endTutorial;
    }

    /// <summary>
    /// The index must be within m_dialogdata. Entries differ only in whether the end-tutorial
    /// callback is attached.
    /// </summary>
    public void TestDialog(int index)
    {
        if (m_dialogdata[index].endTutorial == true)
        {
            UIPopupDialog.ShowDialogNoBackground(
               m_dialogdata[index].heading,
                m_dialogdata[index].message,
                m_dialogdata[index].mode,
                EndTutorialCallback);
        }
        else
        {

        UIPopupDialog.ShowDialogNoBackground(
            m_dialogdata[index].heading,
            m_dialogdata[index].message,
            m_dialogdata[index].mode,
            null);
        }

    }

    public void EndTutorialCallback(UIPopupDialog.DialogResponse response)
    {
        UITutorialController.SwitchOff();
        UIProxy._ShowMainMenu(false);
    }

}
