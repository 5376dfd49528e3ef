/*
 * Runs the super attack button. It reads momentum and sprites from the current super attack logic,
 * fills a slider, lights the button only at full momentum and sends "player_super_atk" when
 * pressed at full. OnEnable attaches to the current logic through InitData, and Update refreshes
 * the displayed momentum each frame.
 */
using UnityEngine;

[RequireComponent(typeof(UIImageButton))]
public class SuperButton : MonoBehaviour
{    
    #region Public Properties
    public float momentum
    {
        set
        {
            if(null != m_slider)
            {
                m_slider.sliderValue = value;
                // At 1 or more the button becomes clickable, with glow and full-colour sprites.
                // Below 1 it is disabled and greyed, and the slider sprite fades to m_sliderAlpha.
                if (value >= 1.0f)
                {
                    if(null != m_button)
						m_button.enabled = true;

                    if(null != m_glowSprite)
						m_glowSprite.enabled = true;
						
					if(null != m_backgroundSprite)
						m_backgroundSprite.color = Color.white;
					
					if(null != m_sliderSprite)
					{
						m_sliderSprite.color = Color.white;
						m_sliderSprite.alpha = 1;
					}
                }
                else
                {
                    if(null != m_button)
						m_button.enabled = false;

					if(null != m_glowSprite)
						m_glowSprite.enabled = false;
					
					if(null != m_backgroundSprite)
						m_backgroundSprite.color = Color.grey;
					
					if(null != m_sliderSprite)
					{
                        m_sliderSprite.color = Color.grey;
                        m_sliderSprite.alpha = m_sliderAlpha;
					}

                }
            }
        }
		// Reads the slider, so m_slider must be assigned, and after the cap in Update a press sees
		// 0.95 and is ignored.
		private get
		{
			return m_slider.sliderValue;
		}
    }
    #endregion

    #region Instance Members
    [SerializeField] UISprite m_backgroundSprite;
    [SerializeField] UISprite m_sliderSprite;
    [SerializeField] UISlider m_slider;
    [SerializeField] UISprite m_glowSprite;
    private UIImageButton m_button;

    private SuperAttack m_superAttackLogic;
    [SerializeField] float m_sliderAlpha = 0.5f;
    #endregion

    #region MonoBehaviour Implement
    protected void Awake()
    {
        m_button = gameObject.GetComponent<UIImageButton>();
        Dbg.Assert(m_button, "Missing reference.");
        
        if (null == m_slider)
        {
            Dbg.LogWarn("[SuperButton] - Slider UI is missing", Dbg.NBLogType.COMMON_WARNING);
        }
    }
    #endregion

    #region Instance Method
    private void InitData()
    {
        if (null != SuperAttackSystem.Instance &&
            null != SuperAttackSystem.Instance.superAttackLogic)
        {
            // Removing the handler from the previous logic's data keeps a stale logic from
            // toggling this button.
            if (null != m_superAttackLogic)
            {
                m_superAttackLogic.data.onUsableCallback -= OnSkillEnableOrDisable;
            }

            m_superAttackLogic = SuperAttackSystem.Instance.superAttackLogic;

            SuperAttackData superAttackData = m_superAttackLogic.data;

            ChangeSprite(superAttackData.frameSprite, superAttackData.glowSprite, superAttackData.sliderSprite);
            superAttackData.onUsableCallback += OnSkillEnableOrDisable;

            // Setting momentum applies the enabled or greyed look at once instead of waiting for
            // Update.
            momentum = superAttackData.momentum;
        }
    }

    private void ChangeSprite(string p_frameSprite, string p_glowSprite, string p_sliderSprite)
    {

        // All button states share the frame sprite, so the image does not change on hover or
        // press.
        m_button.hoverSprite = p_frameSprite;
        m_button.normalSprite = p_frameSprite;
        m_button.pressedSprite = p_frameSprite;
        m_backgroundSprite.spriteName = p_frameSprite;

        m_glowSprite.spriteName = p_glowSprite;
        m_sliderSprite.spriteName = p_sliderSprite;

    }

    private void OnBtnPressed(GameObject p_sender)
    {
        // The gate uses the displayed value, not the logic's, so the cap in Update also blocks
        // presses.
        if (this.momentum < 1.0f)
            return;
        Messenger.Invoke("player_super_atk");
    }
    #endregion
    #region Callbacks
    private void OnSkillEnableOrDisable(bool p_enable)
    {
        // Usable-state changes show or hide the whole button.
        gameObject.SetActiveRecursively(p_enable);
    }
    #endregion
    #region Unity Method
    private void OnEnable()
    {
        // Initialised lazily on enable, and refreshed when the active logic has changed, because
        // the super attack system may not exist yet at Awake.
        if (null == m_superAttackLogic ||
            (null != SuperAttackSystem.Instance &&
             m_superAttackLogic != SuperAttackSystem.Instance.superAttackLogic))
        {
            InitData();
        }

        // Hiding the object when there is no logic also stops Update, which dereferences it, from
        // running.
        if (null == m_superAttackLogic || !m_superAttackLogic.data.isSkillUsable)
        {
            gameObject.SetActiveRecursively(false);
        }
    }

    private void Update()
    {
        // Full momentum is shown as 0.95 while the logic refuses to trigger, which keeps the
        // button disabled and unpressable.
        if (m_superAttackLogic.data.momentum == 1.0f && !m_superAttackLogic.CanTriggerSuperAttack())
        {
            this.momentum = 0.95f;                      //Don't allow it to go to 100% because user may have low scores
        }
        else
        {
            this.momentum = m_superAttackLogic.data.momentum;
        }
    }
    #endregion
}
