using UnityEngine;

/// This class is basically a triggered self buff skill where the skill is triggered by a specific event, then apply modifers directly to the player_data to achieve a self buff effect.
public class ArmorSetPlayerSkill : PlayerSkill, ArmorSetSkill {
    #region Mono functions

    protected override void Awake() {
        base.Awake();
        // The listener is added in Awake and removed in OnDestroy, so it stays registered while
        // the component is disabled. That is why the handler checks enabled.
        Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_end", OnCutsceneEnd);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        Messenger<CutsceneController.CutsceneType>.RemoveListener("cutscene_end", OnCutsceneEnd);
    }

    #endregion

    #region Member variables

    protected bool m_skillTriggered = false;

    [SerializeField] protected string m_armourSetName = string.Empty;
    [SerializeField] protected SkillEnum.SelfSkill m_selfSkill = SkillEnum.SelfSkill.None;
    [SerializeField] protected SkillEnum.ArmorSetSkill m_armorSkill = SkillEnum.ArmorSetSkill.None;
    [SerializeField] protected CutsceneController.CutsceneType m_cutsceneEnum = CutsceneController.CutsceneType.NONE;

    #endregion

    #region Skill override functions

    public virtual void TriggerSkill() {
        if (!enabled) { return; }
        
        // The first trigger plays the cutscene; the actual effect waits for OnCutsceneEnd. Without
        // a cutscene controller, the skill effect runs immediately and the flag stays false.
        if (!m_skillTriggered && null != CutsceneController.Instance) {
            PreCutsceneInitialization();
            
            StartCoroutine(CutsceneController.Instance.PlayCutscene(m_cutsceneEnum, null));
        } else {
            _TriggerSkill();
        }
    }

    protected virtual void _TriggerSkill() { }

    /// This method is called when the cutscene ends.
    /// Checks if the cutscene is the enum we need, then marks the skill as triggered and runs the post cutscene initialization.
    protected virtual void OnCutsceneEnd(CutsceneController.CutsceneType p_cutscene) {
        if (!enabled) { return; }

        // Every cutscene end is broadcast, so only the configured cutscene type marks the skill as
        // triggered.
        if (p_cutscene != m_cutsceneEnum) {
            return;
        }
        
        m_skillTriggered = true;
        PostCutsceneInitialization();
    }

    #endregion

    #region Implementation

    public override SkillEnum.SelfSkill selfSkillType {
        get { 
            return m_selfSkill; 
        }
    }

    public SkillEnum.ArmorSetSkill armorSkillType {
        get {
            return m_armorSkill;
        }
    }

    /// This method allows custom skills to do their thing before the cutscene starts.
    /// Default implementation does nothing.
    protected virtual void PreCutsceneInitialization() { }
    /// This method allows custom skills to do their thing after a cutscene ends.
    /// Default implementation does nothing.
    protected virtual void PostCutsceneInitialization() { }


    #endregion

    #region ArmorSkill implementation

    public bool skillTriggered { get { return m_skillTriggered; } }

    public override bool DoesCharacterHaveSkill(PlayerData p_data) {
        // An empty set name never matches, so a component that is left unconfigured gives no
        // skill.
        bool armourSetValid = string.IsNullOrEmpty(m_armourSetName) ? false : p_data.IsEquipingFullSet(m_armourSetName);

        return armourSetValid;
    }

    #endregion
}
