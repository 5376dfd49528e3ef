/*
 * Shows a fight-number announcement, either "fight X of Y" built from digit sprites or a
 * boss-battle banner, and hides itself when its animation stops. Show sets up the sprites and
 * stores a callback. Update then polls the animation each frame, invokes the callback once
 * playback has ended and deactivates the whole object, which stops further Update calls.
 */
using UnityEngine;

public class BattleTextDisplay : SingletonComponent<BattleTextDisplay>
{
	public delegate void Callback();
	
	private Callback m_endCallback;
	public UISprite m_textBattle;
	public UISprite m_textBossBattle;
	public UISprite m_textOf;
	
	/// <summary>
	/// Digit slots: 0 and 1 hold the tens and units of the current fight, and 2 and 3 show the
	/// maximum fight count.
	/// </summary>
	public UISprite[] m_numbers = new UISprite[4];
	
	void Awake()
	{
		foreach (UISprite n in m_numbers)
		{
			if (n == null)
			{
				Dbg.LogError("Missing number sprite.", Dbg.NBLogType.COMMON_ERROR);
				return;
			}
		}
	}
	
	public void Show(int p_currentFight, int p_maxFight, bool p_bossBattle, Callback p_endCallback)
	{
		// Both counts must fit in two digits (0 to 99), because each number has only two digit
		// slots.
		if (p_currentFight < 0 || p_maxFight < 0 || 
			p_currentFight >= 100 || p_maxFight >= 100)
		{
			Dbg.LogError("Invalid number of fight: " + p_currentFight + "/" + p_maxFight, Dbg.NBLogType.COMMON_ERROR);
			return;
		}	
		
		gameObject.SetActiveRecursively(true);
		
		if (p_bossBattle == false)
		{
			if (m_textBattle != null)
			{
				m_textBattle.gameObject.active = true;
			}	
			if (m_textBossBattle != null)
			{
				m_textBossBattle.gameObject.active = false;
			}	
			
			// Example: 3 of 12 hides slot 0, puts "3" in slot 1, and puts "1" and "2" in slots 2
			// and 3.
			if (p_currentFight >= 10)
			{
				m_numbers[0].spriteName = GetSpriteName(p_currentFight/10);
				m_numbers[0].gameObject.active = true;
			}
			else
			{
				m_numbers[0].gameObject.active = false;
			}
			if (p_maxFight >= 10)
			{
				m_numbers[2].spriteName = GetSpriteName(p_maxFight/10);
				m_numbers[2].gameObject.active = true;
				m_numbers[3].spriteName = GetSpriteName(p_maxFight%10);
				m_numbers[3].gameObject.active = true;
			}
			else
			{				
				m_numbers[2].spriteName = GetSpriteName(p_maxFight%10);
				m_numbers[3].gameObject.active = false;
			}
			
			m_numbers[1].spriteName = GetSpriteName(p_currentFight%10);
			m_numbers[1].gameObject.active = true;
			
		}
		else
		{
			if (m_textBattle != null)
			{
				m_textBattle.gameObject.active = false;
			}	
			if (m_textBossBattle != null)
			{
				m_textBossBattle.gameObject.active = true;
			}	
			
			if (m_textOf != null)
			{
				m_textOf.gameObject.active = false;
			}			
			
			foreach (UISprite i in m_numbers)
			{
				if (i != null)
				{
					i.gameObject.active = false;
				}
			}
		}
		
		m_endCallback = p_endCallback;
	}
	
	/// <summary>
	/// Show passes only single digits, from division or modulo by 10 of values below 100, so the
	/// else branch is not reached from there.
	/// </summary>
	private string GetSpriteName(int p_number)
	{
		string spriteName = "battle_announcement/generic_";
		if (p_number < 10)
		{
			spriteName += p_number;
		}
		else
		{
			spriteName += "0";
		}		
		return spriteName;
	}
	
	/// <summary>
	/// Polls the Animation on this object each frame; the stored callback runs on the first frame
	/// playback is found stopped.
	/// </summary>
	void Update()
	{
		if (animation.isPlaying == false)
		{
			if (m_endCallback != null)
			{
				m_endCallback();
			}
			gameObject.SetActiveRecursively(false);
		}
	}
}
