using UnityEngine;

public class UIBadge : MonoBehaviour
{
    public UILabel m_label;
    public int m_number;

    public bool disableWhenZero;

    public void SetNumber(int p_number)
    {
        m_number = p_number;
        
        if (null != m_label)
        {
            // Appending the empty string turns the number into text.
            m_label.text = m_number + string.Empty;
        }
        // Only exactly zero hides the badge. A later non-zero value shows it again.
        if (disableWhenZero && m_number  == 0)
        {
            gameObject.SetActiveRecursively(false);
        }
        else if (disableWhenZero)
        {
            gameObject.SetActiveRecursively(true);
        }
    }
}
