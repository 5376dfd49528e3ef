/// <summary>
/// Tutorial block logic that holds back the base block behaviour until a "tutorial_free_battle"
/// message arrives. Before that, each block only starts the perfect-block timer on a 100-second
/// countdown; after it, the base handling runs.
/// </summary>
public class FirstCombatTutorialBlockLogic : BlockSystem
{  
    bool m_isFreeBattle = false;

    protected override void Awake()
    { 
        base.Awake();

        Messenger.AddListener("tutorial_free_battle", OnTutorialFreeBattle);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Messenger.RemoveListener("tutorial_free_battle", OnTutorialFreeBattle);
    }

    void OnTutorialFreeBattle()
    {
        m_isFreeBattle = true;
    }

    protected override void OnPlayerBlock()
    {  
        if (m_isFreeBattle) {
            base.OnPlayerBlock();
        }
        else {
            m_perfectBlockTimer.CountDown(100.0f);
        }
    }  
}
