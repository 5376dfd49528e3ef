using UnityEngine;
/// <summary>
/// Contains a collection of coins.
/// Dropping a coin will show numbers of $ and activate a drop animation based on a specified position.
/// </summary>
public class CoinsContainer : DamageValueContainer
{
	CoinsDrop[] m_coins;
	public Color m_textColor = Color.white;
	
	protected override void Start()
	{
		base.Start();
		
		m_coins = GetComponentsInChildren<CoinsDrop>(true);
	}
	
	/// <summary>
	/// Shows the coin value as a text number and launches a free coin sprite 80 units above the
	/// reference point on screen.
	/// </summary>
	public void DropCoin(int p_value)
	{	
		DisplayDamage(p_value, p_value, m_textColor, "damage_value_normal", string.Empty);	
		CoinsDrop currentCoin = null;
		foreach (CoinsDrop c in m_coins)
		{
			if (!c.gameObject.active)
			{
				currentCoin = c;
				break;
			}
		}
		if (currentCoin != null)
		{
			Vector3 position = UiUtils.GetScreenPos(m_referencePosition.position, this.BattleCamera, m_uiCam);
			position.y += 80;
			currentCoin.Show(position);
		}
		else
		{
			Debug.LogWarning("There is no coin sprite available.");
		}
	}
	
	/// <summary>
	/// Assumes coins and text labels are paired by index, so each coin hides when its matching text
	/// ends; both arrays must be the same length or longer on the coin side.
	/// </summary>
	private void LateUpdate()
	{
		for (int i = 0; i < m_damageValueScripts.Length; ++i)
		{
			DamageValue damageValue = m_damageValueScripts[i];
			CoinsDrop coin = m_coins[i];
			if (!damageValue.gameObject.active && coin.gameObject.active)
			{
				coin.Hide();
			}
		}
	}
}
