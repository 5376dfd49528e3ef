/*
 * Displays momentum on a set of sliders and blinks the bars and "super" texts while momentum is
 * full. SliderValue only stores the value. Update copies it to every slider each frame, starts the
 * blink loop when momentum first reaches 1 and stops it when momentum falls below 1. The blink
 * timer is paused while the component is disabled.
 */
using UnityEngine;

public class MomentumBar : MonoBehaviour
{
    #region Editor Variables
    public UISlider[] m_chargeBars;
    public UISprite[] m_superTexts;

    public float m_blinkTime = .06f;
    #endregion
    #region Instance Members
    private NBTimer m_blinkTimer;
    private int m_barBlinkIndex;
    private int m_textBlinkIndex;
    private float m_sliderValue;
    private float m_oldSliderValue;
    #endregion

    #region Properties
    public float SliderValue
    {
        set
        {
            if (null == m_chargeBars)
                return;
            
            // This value is not clamped, so only exactly 1.0 counts as full in Update; a value
            // such as 1.2 never starts the blink.
            m_oldSliderValue = m_sliderValue;
            m_sliderValue = value;
            // Texts hide at once on a drop below full, before the next Update stops the blink.
            if (value < 1.0f)
            {
                ShowText(-1);
            }
            
        }
    }
    #endregion
    
    #region Event Handlers
    private void OnBlinkTimeEnded()
    {
        // Empty arrays are skipped so the modulo never divides by zero.
        if (m_chargeBars.Length > 0)
        {
            m_barBlinkIndex++;
            m_barBlinkIndex %= m_chargeBars.Length;
            ShowBar(m_barBlinkIndex);
        }
        if (m_superTexts.Length > 0)
        {
            m_textBlinkIndex++;
            m_textBlinkIndex %= m_superTexts.Length;
            ShowText(m_textBlinkIndex);
        }

        m_blinkTimer.CountDown(m_blinkTime, "OnBlinkTimeEnded");
    }
    #endregion
    
    #region Instance Methods
    public void ShowBar(int p_index)
    {
        for (int i = 0; i < m_chargeBars.Length; ++i)
        {
            if (i == p_index)
                m_chargeBars[i].gameObject.SetActiveRecursively(true);
            else
                m_chargeBars[i].gameObject.SetActiveRecursively(false);
        }
    }

    public void ShowText(int p_index)
    {
        for (int i = 0; i < m_superTexts.Length; ++i)
        {
            if (i == p_index)
                m_superTexts[i].gameObject.SetActiveRecursively(true);
            else
                m_superTexts[i].gameObject.SetActiveRecursively(false);
        }
    }
    #endregion
    
    #region Unity Methods
    private void OnEnable()
    {
        // Awake has already created the timer by the time OnEnable runs.
        m_blinkTimer.Pause(false);
    }

    private void OnDisable()
    {
        m_blinkTimer.Pause(true);
    }

    private void Awake()
    {
        m_blinkTimer = gameObject.AddComponent<NBTimer>();
    }

    private void Start()
    {
        if (null == m_chargeBars || null == m_superTexts)
        {
            enabled = false;
        }

        // All texts start hidden.
        ShowText(-1);
    }

    private void Update()
    {
        foreach (UISlider slider in m_chargeBars)
        {
            slider.sliderValue = m_sliderValue;
        }

        // Rising to exactly 1 starts the blink and shows the first text; falling below 1 resets
        // the timer and leaves only the first bar showing.
        if (m_oldSliderValue < 1.0f && m_sliderValue == 1.0f)
        {
            m_blinkTimer.CountDown(m_blinkTime, "OnBlinkTimeEnded");
            ShowText(0);
        }
        else if (m_oldSliderValue >= 1.0f && m_sliderValue < 1.0f)
        {
            m_blinkTimer.Reset();
            ShowBar(0);
            ShowText(-1);
        }
        m_oldSliderValue = m_sliderValue;
    }
    #endregion

}
