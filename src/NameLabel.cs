/*
 * Keeps a name label over a world-space reference point by projecting it from the battle camera
 * into UI space each frame. The label hides while the reference point is unset or its object is
 * inactive.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class NameLabel : MonoBehaviour 
{
    #region Instance Members
    private UILabel m_label;
    private Camera m_uiCam;
    private Transform m_referencePoint;
    #endregion

    #region Properties
    public Camera UiCam
    {
        set
        {
            m_uiCam = value;
        }
    }

	public Camera BattleCamera
	{
		private get; set;
	}

    public Transform ReferencePoint
    {
        set
        {
            m_referencePoint = value;
            if (value != null)
            {
                // Assigning a reference point reactivates the object that Awake deactivated.
                gameObject.active = true;
            }
        }
    }

    public string CharacterName
    {
        set
        {
            // The label is fetched here too because this setter can run before Awake, which Unity
            // delays until the object is first active. The value is a localization key.
            if (m_label == null)
            {
                m_label = gameObject.GetComponent<UILabel>();
            }
            if (null != m_label)
            {
                m_label.text = NBLocalization.Instance.Get(value);
            }
        }
    }
    #endregion

    #region MonoBehaviour Implementation
    private void Awake()
    {
        if (m_referencePoint == null)
        {
            gameObject.active = false;
        }
        m_label = gameObject.GetComponent<UILabel>();
    }

    private void FixedUpdate()
    {
        if (m_referencePoint != null)
        {
            // Mirrors the reference object's active state, which Update then checks.
            m_label.enabled = m_referencePoint.gameObject.active;
        }
    }

    private void Update()
    {
        if (m_label == null || !m_label.enabled || m_referencePoint == null)
        {
            return;
        }

        Vector3 pos = UiUtils.GetScreenPos(m_referencePoint.position, BattleCamera, m_uiCam);
        // Zero depth keeps the label on the UI plane.
        pos.z = 0;
        m_label.transform.position = pos;
    }
    #endregion
}
