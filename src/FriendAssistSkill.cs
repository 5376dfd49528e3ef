/*
 * Base for friend assist skills. It holds the cutscene type, sprite names and serialized skill
 * data, and lazily resolves the friend's object and data from the stage manager's first friend
 * slot. Trigger checks that the skill is enabled and usable and that both player and monster are
 * alive. It then runs a coroutine that plays the assist cutscene, restores time scale and hides
 * the friend. If the player survived, it calls the subclass effect and broadcasts which assist
 * fired. Subclasses supply the assist type and the effect.
 */
using UnityEngine;
using System.Collections;

public abstract class FriendAssistSkill : Skill {
    
    [SerializeField] protected CutsceneController.CutsceneType m_cutsceneEnum = CutsceneController.CutsceneType.NONE;
    [SerializeField] protected string m_spriteName = string.Empty;
    [SerializeField] protected string m_darkSpriteName = string.Empty;
    [SerializeField] private FriendAssistData m_skillData;

    private GameObject m_friend;
    private PlayerData m_friendData;

    public abstract SkillEnum.AssistSkill assistSkillType { get; }

    public virtual string spriteName { get{ return m_spriteName; } }
    public virtual string darkSpriteName { get{ return m_darkSpriteName; } }

    protected GameObject friend {
        get{
            // The value is cached after the first successful lookup; while no stage manager exists
            // it stays null and every read tries again.
            if(m_friend == null) {
                StageManager stage = SingletonComponent<StageManager>.Instance;
                if(stage != null) {
                    m_friend = stage.FriendObjects[0];
                }
            }

            return m_friend;
        }
        private set{
            m_friend = value;
        }
    }

    protected PlayerData friendData {
        get{
            if(m_friendData == null) {
                StageManager stage = SingletonComponent<StageManager>.Instance;
                if(stage != null) {
                    m_friendData = stage.GetFriendData(0);
                }
            }

            return m_friendData;
        }
        private set{
            m_friendData = value;
        }
    }

    public CutsceneController.CutsceneType cutsceneEnum { get{ return m_cutsceneEnum; } }

    public SkillData skillData {
        get {
            return m_skillData;
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy ();
    }

    public override bool DoesCharacterHaveSkill(PlayerData p_data)
    {
        if(p_data == null) {
            return false;
        }
        // Only characters whose friend assist type equals this subclass's type count as having the
        // skill.
        return p_data.FriendAssistSkill == this.assistSkillType;
    }

    public virtual void Trigger() {
        if(CanTriggerSkill()) {
            StartCoroutine(PlayCutscene());
        }
    }

    protected virtual bool CanTriggerSkill() {
        return enabled && 
               friendData != null && 
               player != null && 
               monster != null && 
               player.Data.Hp > 0 && 
               monster.Data.Hp > 0 && 
               m_skillData.isSkillUsable;
    }

    protected IEnumerator PlayCutscene() {
        CutsceneController cutsceneController = SingletonComponent<CutsceneController>.Instance;
        // Without a cutscene controller the whole assist, effect included, is skipped.
        if(cutsceneController == null) {
            yield break;
        }

        yield return StartCoroutine(cutsceneController.PlayCutscene(cutsceneEnum));
        // Time scale is forced back to 1 after the cutscene, whatever it was set to during it.
        Time.timeScale = 1;
        friend.SetActiveRecursively(false);
        // The player can die during the cutscene; then the effect and the broadcast are skipped,
        // but the friend has already been hidden.
        if(player.Data.Hp == 0) {
            yield break;
        }

        OnSkillTrigger();
        Messenger<SkillEnum.AssistSkill>.Invoke("friend_assist", assistSkillType);
    }

    public abstract void OnSkillTrigger();

}
