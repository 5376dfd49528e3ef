/*
 * Forwards an NGUI click on this object to m_eventReceiver's OnClick, passing this object along as
 * the argument.
 */
using UnityEngine;

public class NGUIEventPasser : MonoBehaviour
{
    public GameObject m_eventReceiver;

    public void OnClick()
    {
        m_eventReceiver.SendMessage("OnClick", gameObject);
    }
}
