/*
 * Shows floating damage and heal numbers for a character during battle. Start finds the HUD object
 * named by m_damageValueHUD and its DamageValueContainer, then hands that container the battle and
 * HUD cameras and a cloned reference point that sits on the character. OnHit and OnHeal both route
 * into DisplayDamageValue, which does nothing until Start has succeeded. A cutscene start hides
 * every value on screen, and Awake subscribes to that message while OnDestroy unsubscribes.
 */
using UnityEngine;

public class CharacterDamageDisplay : MonoBehaviour
{
	public string m_referencePointGameObject;
	public string m_damageValueHUD;
	public Transform m_attachRoot;

	private GameObject			m_damagePoint;
	protected DamageValueContainer	m_damageValue;

	/// <summary>
	/// The script stays enabled only when a BattleManager exists, and Unity does not run Start on a
	/// disabled script. The cutscene listener is added either way.
	/// </summary>
	protected virtual void Awake() {
		if (SingletonComponent<BattleManager>.Instance != null)
			enabled = true;
		else
			enabled = false;

		Messenger<CutsceneController.CutsceneType>.AddListener(
				CutsceneMessage.CUTSCENE_START,
				OnCutsceneStart);
	}
	
	/// <summary>
	/// Each early return leaves m_damageValue null, which is the signal ReStart checks before
	/// trying again.
	/// </summary>
	protected virtual void Start() {
		GameObject hud = GameObject.Find(m_damageValueHUD);
		if (hud == null) {
			Debug.LogError("Cannot find " + m_damageValueHUD + " game-object in the scene.");
			return;
		}
		
		m_damageValue = hud.GetComponentInChildren<DamageValueContainer>();
		if (m_damageValue == null) {
			Debug.LogError("There's no 'DamageValueContainer' component attached to the game-object: " + hud);
			return;
		}
		
		//----- Instantiate the damage reference point (can be either empty-game-object or a pre-fab; doesn't matter).
		m_damagePoint = GameObject.Instantiate(GameObject.Find(m_referencePointGameObject)) as GameObject;
		// Either camera may stay null if its object or component is missing, and the container
		// receives the null as it is.
		Camera battleCam = null;
		GameObject camRoot = GameObject.Find("Camera_Root");
		if (camRoot != null)
		{
			BattleCamera battleCamComp = camRoot.GetComponent<BattleCamera>();
			if (battleCamComp && battleCamComp.MainCameraNode)
			{
				battleCam = battleCamComp.MainCameraNode.camera;
			}
		}
		GameObject hudCam = GameObject.Find("Battle HUD Camera");
		m_damageValue.BattleCamera = battleCam;
		m_damageValue.UiCam = hudCam != null ? hudCam.camera : null;
		// The clone's own position is treated as an offset and added to the character position.
		// For example, an offset of (0,2,0) with the character at (5,0,3) gives (5,2,3), and
		// setting the parent afterwards keeps that world position.
		m_damageValue.ReferencePosition = m_damagePoint.transform;
		
		// Sync the instantiated point with the character-position.
		m_damagePoint.transform.position += transform.position;
		
		if (null == m_attachRoot)
			m_damagePoint.transform.parent = this.transform;	    // Attach the damage reference point to the current character.
		else m_damagePoint.transform.parent = m_attachRoot;	    // Attach the damage reference point to the given attach root.
	}

	/// <summary>
	/// Runs Start again only if it never found a container, so the reference point is not cloned
	/// twice.
	/// </summary>
	public virtual void ReStart() {
		if (m_damageValue == null) {
			Start();
		}
	}
	
	protected virtual void OnDestroy()
	{
		Messenger<CutsceneController.CutsceneType>.RemoveListener(
				CutsceneMessage.CUTSCENE_START,
				OnCutsceneStart);
	}

	
	protected virtual void OnHit(DamageData p_damage) {
		DisplayDamageValue(p_damage);
	}
	
	/// <summary>
	/// Attacker stays null here, which DisplayDamageValue tolerates because the Heal type skips
	/// reading the attacker element.
	/// </summary>
	protected virtual void OnHeal(float p_hp) {
		DamageData healDamage = new DamageData();
		healDamage.rawDamage = p_hp;
		healDamage.finalDamage = p_hp;
		healDamage.attacker = null;
		healDamage.defender = null;
		healDamage.damageType = DamageType.Heal;
		DisplayDamageValue(healDamage);
	}

	public void OnCutsceneStart(CutsceneController.CutsceneType p_cutscene)
	{
		Dbg.Log("CharacterDamageDisplay.OnCutsceneStart", Dbg.NBLogType.COMMON_LOG);
		if (m_damageValue != null)
		m_damageValue.HideAllDamageValue();
		else
		Dbg.Log("CharacterDamageDisplay.OnCutsceneStart:  m_damageValue is null!!!!!!!", Dbg.NBLogType.COMMON_LOG);
	}

	public virtual void DisplayDamageValue(DamageData p_damage) {
		if (m_damageValue == null)
			return;
		
		// Block and None hits are shown only when they still deal damage: a Block with finalDamage
		// 0 is hidden, while a Block with finalDamage 5 is shown.
		bool displayDamage  = (p_damage.damageType != DamageType.Block &&
		                       p_damage.damageType != DamageType.None) ||
			(p_damage.finalDamage != 0);
		if (displayDamage)
		{
			// The container found in Start must be a NormalDamageValueContainer for this cast.
			// Heals use Element.Type.Max as their element, and damage values are truncated to int.
			NormalDamageValueContainer damageValue = (NormalDamageValueContainer)m_damageValue;
			Element.Type damageElement = p_damage.damageType == DamageType.Heal ? Element.Type.Max : p_damage.attacker.AttackElement;  
			damageValue.DisplayDamage((int)p_damage.rawDamage,(int)p_damage.finalDamage, p_damage.damageType, damageElement);
		}
	}
}
