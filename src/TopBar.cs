/*
 * Player status bar that writes the name with level, the IGC and PC amounts, XP and stamina loss
 * into NGUI widgets, and enables or disables the two add buttons. A currency label that has a
 * CountingNumber component is given the value to count toward; otherwise its text is set directly.
 */
using UnityEngine;

public class TopBar : MonoBehaviour
{
	public UILabel labelStamina;
	public UILabel labelStaminaDecrement;
	public UILabel labelPlayerName;
	public UILabel labelIGC;
	public UILabel labelPC;
		
	public UISlider sliderXP;
	public UILabel labelXPPercentage;

    public UILabel labelTimer;

    public UIButton buttonVallador;
    public GameObject buttonAddStamina;
	public GameObject buttonAddPC;
	
	void Start()
	{
	}
	public void SetName(string name, int lvl)
	{
        labelPlayerName.text = name + " (LVL " + lvl + ")";
	}

	public void SetIGC(int p_value)
	{
		if(null != labelIGC)
		{
			CountingNumber tmpCounting = labelIGC.GetComponent<CountingNumber>();
			if(null != tmpCounting)
			{
				tmpCounting.SetValue(p_value);
			}
			else
			{
				labelIGC.text = p_value.ToString();
			}
		}
	}
	
	public void SetPC(int p_value)
	{
		if(null != labelPC)
		{
			CountingNumber tmpCounting = labelPC.GetComponent<CountingNumber>();
			if(null != tmpCounting)
			{
				tmpCounting.SetValue(p_value);
			}
			else
			{
				labelPC.text = p_value.ToString();
			}
		}
	}
	
	/// <summary>
	/// Sets the xp bar.
	/// </summary>
	/// <param name='rate'>
	/// rate of xp, sliderValue is set by rate
	/// </param>
	public void SetXP(float rate, int level=0)
	{
        // At level 50 or above the bar is forced empty. Otherwise, a rate of 0.537 fills the bar
        // to 0.537 and the label floors the value to 53%.
        if (level >= 50)
            rate = 0.0f;
		sliderXP.sliderValue = rate;
		labelXPPercentage.text = Mathf.FloorToInt(rate * 100.0f) + "%";
	}

    public void EnableAddStaminaBtn(bool p_enable)
    {
        UIButton tmpBtn = buttonAddStamina.GetComponent<UIButton>();
        if(null != tmpBtn)
        {
            tmpBtn.isEnabled = p_enable;
        }
    }
	
	public void EnableAddPCBtn(bool p_enable)
	{
		UIButton tmpBtn = buttonAddPC.GetComponent<UIButton>();
		if(null != tmpBtn)
		{
			tmpBtn.isEnabled = p_enable;
		}
	}

	/// <summary>
	/// Decrements the stamina.
	/// </summary>
	/// <param name='decrementValue'>
	/// Decrement value.
	/// </param>
	public void DecrementStamina(int decrementValue)
	{		
		if(null != labelStamina && null != labelStaminaDecrement)
		{
			Vector2 currSize = labelStamina.relativeSize;				
			Vector3 pos = labelStamina.transform.localPosition;
			// Places the decrement label to the left of the stamina text by that text's rendered
			// width: a relative size of 2.5 at scale 20 moves it 50 units left.
			pos.x = pos.x - currSize.x * labelStamina.transform.localScale.x;
			labelStaminaDecrement.transform.localPosition = pos;
			
			labelStaminaDecrement.color = Color.red;
			labelStaminaDecrement.text = "-" + decrementValue.ToString();
				
			labelStaminaDecrement.gameObject.active = true;			
			// Over one second the label fades from red to transparent white while sliding 100
			// units down from its start.
			TweenColor.Begin(labelStaminaDecrement.gameObject, 1.0f, new Color(1, 1, 1, 0));
			TweenPosition.Begin(labelStaminaDecrement.gameObject, 1.0f, new Vector3(pos.x, pos.y - 100f, pos.z));
		}
	}
}
