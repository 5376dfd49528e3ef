/*
 * Shows one charge level on several sliders at once. When the charge reaches full, it blinks by
 * cycling visibility through the bars and the "super" text sprites until the charge drops again.
 * SliderValue writes the value, Update detects the charge crossing the full mark, and the timer
 * callback re-arms itself to step the blink.
 */
using UnityEngine;

public class FigureOf8ChargeBar : MonoBehaviour
{
    #region Editor Variables
    public UISlider[] m_chargeBars;
    public UISprite[] m_superTexts;

    public float m_blinkTime = .06f;
    #endregion


    private NBTimer m_blinkTimer;
    private int m_barBlinkIndex;
    private int m_textBlinkIndex;
    private float m_oldSliderValue;

    #region Properties
    public float SliderValue
    {
        set
        {
            if (null == m_chargeBars)
                return;

            // The old value is read from the first bar, so the array needs at least one element.
            m_oldSliderValue = m_chargeBars[0].sliderValue;

            foreach(UISlider slider in m_chargeBars)
                slider.sliderValue = Mathf.Min(value, 1.0f);
        }
    }
    #endregion

    #region Event Handlers
    private void OnBlinkTimeEnded()
    {
        // Each tick advances the bar and text indices independently, wrapping with modulo, then
        // re-arms the timer by its own name so the blink repeats every m_blinkTime seconds.
        m_barBlinkIndex++;
        m_barBlinkIndex %= m_chargeBars.Length;
        ShowBar(m_barBlinkIndex);

        m_textBlinkIndex++;
        m_textBlinkIndex %= m_superTexts.Length;
        ShowText(m_textBlinkIndex);

        m_blinkTimer.CountDown(m_blinkTime, "OnBlinkTimeEnded");
    }
    #endregion
    
    #region Private Methods
    private void ShowBar(int p_index)
    {
        for (int i = 0; i < m_chargeBars.Length; ++i)
        {
            if (i == p_index)
                m_chargeBars[i].gameObject.SetActiveRecursively(true);
            else
                m_chargeBars[i].gameObject.SetActiveRecursively(false);
        }
    }

    private void ShowText(int p_index)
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
    private void Awake()
    {
        m_blinkTimer = gameObject.AddComponent<NBTimer>();
    }

    private void Start()
    {
        // Missing arrays disable the component so Update never indexes them.
        if (null == m_chargeBars || null == m_superTexts)
        {
            enabled = false;
        }
    }

    private void Update()
    {
        // On the rise to full, blinking starts and the first text shows. On the fall below full,
        // the timer resets, only the first bar stays visible, and every text hides, since index -1
        // matches none.
        if (m_oldSliderValue < 1.0f && m_chargeBars[0].sliderValue == 1.0f)
        {
            m_blinkTimer.CountDown(m_blinkTime, "OnBlinkTimeEnded");
            ShowText(0);
        }
        else if (m_oldSliderValue >= 1.0f && m_chargeBars[0].sliderValue < 1.0f)
        {
            m_blinkTimer.Reset();
            ShowBar(0);
            ShowText(-1);
        }

        m_oldSliderValue = m_chargeBars[0].sliderValue;
    }
    #endregion

}
