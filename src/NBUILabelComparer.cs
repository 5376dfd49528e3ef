/*
 * Shows two integers in labels with a <, > or = sign between them and colours each side by whether
 * it is smaller, larger or equal. Raising setLabel makes the next Update redraw once from
 * leftOperand and rightOperand.
 */
using UnityEngine;

public class NBUILabelComparer : MonoBehaviour
{
	public UILabel m_leftOperand;
	public UILabel m_comparerSign;
	public UILabel m_rightOperand;
	
	public Color m_inferiorColor;
	public Color m_equalColor;
	public Color m_superiorColor;
	
	public int leftOperand = 0;
	public int rightOperand = 0;
	public bool setLabel = false;
	
	/// <summary>
	/// Queues the first draw for the next Update instead of drawing here.
	/// </summary>
	void Start(){
		setLabel = true;
	}

	void Update(){
		if (setLabel){
			SetLabels(leftOperand, rightOperand);
			setLabel = false;
		}
	}

	/// <summary>
	/// Example: 3 and 5 give "&lt;", the left label in the inferior colour and the right in the
	/// superior colour. _showComparer only hides the sign; the colours still apply.
	/// </summary>
	public void SetLabels(int _leftOperand, int _rightOperand, bool _showComparer = true){
		m_leftOperand.text = _leftOperand.ToString();
		m_rightOperand.text = _rightOperand.ToString();
		if (_leftOperand < _rightOperand){
			m_leftOperand.color = m_inferiorColor;
			m_comparerSign.text = "<";
			m_rightOperand.color = m_superiorColor;
		} else if (_leftOperand > _rightOperand){
			m_leftOperand.color = m_superiorColor;
			m_comparerSign.text = ">";
			m_rightOperand.color = m_inferiorColor;
		} else {
			m_leftOperand.color = m_equalColor;
			m_comparerSign.text = "=";
			m_rightOperand.color = m_equalColor;
		}
		m_comparerSign.enabled = _showComparer;
	}
}
