/*
 * Shows the level-up popup: it draws the reached level with digit sprites, prints each stat as
 * old->new, and updates the main menu's top bar. A caller feeds SetLevelUpData, which sets the
 * digits and then lays them out through UpdateGameObjects. It then polls Show until the animation
 * stops and calls Hide. For a jump of several levels, the offset argument shows one step of a
 * linear interpolation between the old and new stats.
 */
using UnityEngine;

public class LevelUpWindow : MonoBehaviour {
	private Animation m_cachedAnim;
	[SerializeField] private UISprite[] m_digits;
	[SerializeField] private UILabel m_staminaValue;
	[SerializeField] private UILabel m_attackValue;
	[SerializeField] private UILabel m_hpValue;
	[SerializeField] private UILabel m_armorValue;

	private int m_tempLevel = -1;
	
	public LevelUpWindow()
	{ }

	/// <summary>
	/// Activates the window and plays the sound only when the window is inactive, so repeated
	/// polling does not replay it. Returns true while the cached animation is still playing.
	/// </summary>
	public bool Show() {
		if(!gameObject.active) {
			UpdateGameObjects();
			SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_level_up_notification", 0.5f);
		}

		if(m_cachedAnim.isPlaying)
			return true;
		return false;
	}
	public void Hide() {
		gameObject.SetActiveRecursively(false);
	}

	/// <summary>
	/// Writes the decimal digits into m_digits, least significant first: 25 gives m_digits[0] the 5
	/// sprite and m_digits[1] the 2 sprite. Level 0 writes nothing, and higher sprites keep their
	/// old names.
	/// </summary>
	public void SetLevelDigits(int p_level) {
		Dbg.Log("LEVELUP:" + p_level, Dbg.NBLogType.COMMON_LOG);
		m_tempLevel = p_level;

		int tmp = p_level;
		int num = 0;

		while(tmp > 9) {
			int dig = tmp % 10;
			tmp = Mathf.FloorToInt(tmp / 10);

			m_digits[num].spriteName = "level_up_" + dig;
			num++;
		}
		if(tmp > 0)
			m_digits[num].spriteName = "level_up_" + tmp;
	}

	public void SetLevelUpData(PlayerData p_oldData, PlayerData p_newData,int p_levelOffset = 0) {
		if(p_oldData == null) {
			Dbg.LogError("Old Stats/Data Missing", Dbg.NBLogType.COMMON_ERROR);
			return;
		}
		if(p_newData == null) {
			Dbg.LogError("New Stats/Data Missing", Dbg.NBLogType.COMMON_ERROR);
			return;
		}

		// The two alphas are the start and end of the chosen step, as fractions of the whole gain.
		// Example: old level 5, new level 8, offset 1 gives alphas 1/3 and 2/3. A stamina rising
		// from 30 to 36 then shows 32->34, and the digits show 7.
		float distance = p_newData.Level - p_oldData.Level;

		float new_alpha = (p_levelOffset + 1) * (1f / distance);
		float old_alpha = (p_levelOffset + 0) * (1f / distance);

		float stamina_diff = p_newData.m_userData.maxStamina - p_oldData.m_userData.maxStamina;
		float attack_diff = p_newData.MaxAttack - p_oldData.MaxAttack;
		float hp_diff = p_newData.MaxHp - p_oldData.MaxHp;
		float armor_diff = p_newData.Def - p_oldData.Def;

		int old_stamina = Mathf.FloorToInt(p_oldData.m_userData.maxStamina + stamina_diff * old_alpha);
		int old_attack = Mathf.FloorToInt(p_oldData.MaxAttack + attack_diff * old_alpha);
		int old_hp = Mathf.FloorToInt(p_oldData.MaxHp + hp_diff * old_alpha);
		int old_armor = Mathf.FloorToInt(p_oldData.Def + armor_diff * old_alpha);

		int new_stamina = Mathf.FloorToInt(p_oldData.m_userData.maxStamina + stamina_diff * new_alpha);
		int new_attack = Mathf.FloorToInt(p_oldData.MaxAttack + attack_diff * new_alpha);
		int new_hp = Mathf.FloorToInt(p_oldData.MaxHp + hp_diff * new_alpha);
		int new_armor = Mathf.FloorToInt(p_oldData.Def + armor_diff * new_alpha);

		SetLevelDigits(p_oldData.Level + (p_levelOffset + 1));

		if(m_staminaValue != null)
			m_staminaValue.text = old_stamina.ToString() + NBColorTags.TAG_GREEN + "->" + new_stamina.ToString() + NBColorTags.TAG_END;
		if(m_attackValue != null)
			m_attackValue.text = old_attack.ToString() + NBColorTags.TAG_GREEN + "->" + new_attack.ToString() + NBColorTags.TAG_END;
		if(m_hpValue != null)
			m_hpValue.text = old_hp.ToString() + NBColorTags.TAG_GREEN + "->" + new_hp.ToString() + NBColorTags.TAG_END;
		if(m_armorValue != null)
			m_armorValue.text = old_armor.ToString() + NBColorTags.TAG_GREEN + "->" + new_armor.ToString() + NBColorTags.TAG_END;

		MainMenu.Instance.topBar.SetXP(0f, 0);
		int nextLV = p_oldData.Level + (p_levelOffset + 1);
		MainMenu.Instance.topBar.SetName(p_oldData.Name, nextLV);

		UpdateGameObjects();
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake() {
		// UpdateGameObjects indexes m_digits up to 2, so fewer than three sprites or an unassigned
		// one is reported here.
		m_cachedAnim = animation;
		if(m_digits.Length < 3)
			Dbg.LogError("Sprites were less than expected, ERRAWR!!!", Dbg.NBLogType.COMMON_ERROR);

		foreach(UISprite sprite in m_digits) {
			Dbg.Assert(sprite, "Sprite was not assigned, ERRAWR!!!");
		}
	}
	public void PauseAnimation() {
		foreach(AnimationState ani in animation) {
			ani.speed = 0f;
		}
	}
	public void ResumeAnimation() {
		SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_popup_ok", 0.5f);
		foreach(AnimationState ani in animation) {
			ani.speed = 1f;
		}
	}

	public void UpdateGameObjects() {
		gameObject.SetActiveRecursively(true);

		// Below 10, only the ones sprite is shown, centred at x = 0. Below 100, the tens sprite
		// (index 1) moves left and the ones sprite moves right, each by 0.4 of its own x scale.
		// Three-digit levels keep all three sprites at their existing positions.
		if(m_tempLevel < 10) {
			m_digits[1].gameObject.SetActiveRecursively(false);
			m_digits[2].gameObject.SetActiveRecursively(false);

			Vector3 pos = m_digits[0].gameObject.transform.localPosition;
			pos.x = 0;
			m_digits[0].gameObject.transform.localPosition = pos;
		}
		else if(m_tempLevel < 100) {
			m_digits[2].gameObject.SetActiveRecursively(false);

			Vector3 pos = m_digits[1].gameObject.transform.localPosition;
			pos.x = m_digits[1].gameObject.transform.localScale.x * -0.4f;
			m_digits[1].gameObject.transform.localPosition = pos;

			pos = m_digits[0].gameObject.transform.localPosition;
			pos.x = m_digits[0].gameObject.transform.localScale.x * 0.4f;
			m_digits[0].gameObject.transform.localPosition = pos;
		}
	}
}
