/*
 * Drives small display effects used around the gacha ceremony. CountingNumber animates a UILabel
 * from its current number to a new one, one unit per tick. FadeIn raises a GUITexture's alpha over
 * a fixed time. FaderGui draws a full-screen tint whose alpha is moved by FadeIn/FadeOut, plus a
 * pulsing corner overlay. FrameRateGui publishes frame-rate and frame-time figures through static
 * properties, and ButtonReceiver forwards NGUI clicks to a UIList.
 */
using UnityEngine;
using System.Collections;

public class CountingNumber : MonoBehaviour
{
    [SerializeField]
    private UILabel m_numberLabel;
    /// <summary>
    /// Ticks per second; 100 gives a wait of 0.01 s between steps, but WaitForSeconds resumes at
    /// most once per frame, so at 60 fps the label advances about 60 per second.
    /// </summary>
    public float m_numberPerSecond = 100.0f;

    /// <summary>
    /// Value currently shown on the label; m_newValue is the target that Count walks towards.
    /// </summary>
    private int m_value;
    private int m_newValue;

    void Awake()
    {
        // Falls back to the first UILabel in the children when none was assigned in the inspector.
        if (null == m_numberLabel)
        {
            m_numberLabel = GetComponentInChildren<UILabel>();
        }
    }

    /// <summary>
    /// Disabling the object halts its coroutines, so the label is snapped to the target here rather
    /// than left part-way through a count.
    /// </summary>
    void OnDisable()
    {
        StopCoroutine("Count");
        m_value = m_newValue;
        m_numberLabel.text = m_value.ToString();
    }

    public void SetValue(int p_value)
    {
        m_newValue = p_value;
        // Restarts the count from whatever value is showing now, so a second call mid-count
        // changes direction or target without jumping.
        StopCoroutine("Count");
        StartCoroutine("Count");
    }

    private IEnumerator Count()
    {
        if (null == m_numberLabel)
        {
            yield break;
        }

        // Step of +1 or -1 towards the target. For example, from 250 to 240, dx is -1 and the
        // label shows 249, 248 … 240 over ten ticks.
        int dx = (int)Mathf.Sign(m_newValue - m_value);
        while (m_value != m_newValue)
        {
            m_value += dx;
            m_numberLabel.text = m_value.ToString();
            yield return new WaitForSeconds(1.0f/m_numberPerSecond);
        }

        // Re-applies the target so the label ends on the exact value.
        m_value = m_newValue;
        m_numberLabel.text = m_value.ToString();
    }
}


public class FadeIn : MonoBehaviour
{
    private GUITexture m_texture;
    private float m_alpha;
    public float m_fadeInTime = 3.0f;

    void Awake()
    {
        m_texture = GetComponent<GUITexture>();
        m_alpha = 0.0f;
    }

    void Update()
    {
        // Once fully opaque, updates stop changing the texture. The last step can leave alpha
        // slightly above 1.
        if (m_alpha >= 1.0f)
        {
            return;
        }

        // Alpha grows by 1/m_fadeInTime per second; with the default 3 s it reaches 1 after
        // roughly three seconds of frames.
        m_alpha += Time.deltaTime * (1.0f / m_fadeInTime);
        m_texture.color = new Color(0.5f, 0.5f, 0.5f, m_alpha);
    }
}

public class FaderGui : SingletonComponent<FaderGui>
{    
    public Texture2D m_texture;
    public FaderModes m_mode;
    public Color m_color = new Color(0f, 0f, 0f, 1f);
    public float m_fadeInTime = 1.0f;
    public float m_fadeOutTime = 1.0f;

    /// <summary>
    /// Working colour and rates for the fade in progress, overwritten by each FadeIn/FadeOut call.
    /// The rates are per-second changes of m_faderValue (1/time), not durations.
    /// </summary>
    private Color m_cColor = new Color(0f, 0f, 0f, 1f);
    private float m_cFadeInRate = 0.3f;
    private float m_cFadeOutRate = 0.3f;

    /// <summary>
    /// Alpha of the full-screen texture: 1 fully covers the screen, 0 is clear.
    /// </summary>
    public float m_faderValue = 1.0f;

    public Texture2D m_textureOverlay;
    /// <summary>
    /// Alpha of the corner overlay, moved back and forth between 0 and 1 while the overlay state is
    /// not None.
    /// </summary>
    private float m_animationValue = 0.0f;
    public float m_fadeInTimeOverlay = 2.0f;
    public float m_fadeOutTimeOverlay = 2.0f;
    private OverlayAnimationStates m_animationState;
    
    public bool ignoreTimeScale { get; set; }

    /// <summary>
    /// Real-time bookkeeping for ignoreTimeScale: the last sample time and the sub-millisecond
    /// remainder carried between frames.
    /// </summary>
    private float m_lastTime = 0f;
    private float m_accumTime = 0f;
    public void Awake()
    {
        m_cColor = m_color;
        m_cFadeInRate = m_fadeInTime;
        m_cFadeOutRate = m_fadeOutTime;
        m_animationState = OverlayAnimationStates.None;

        ignoreTimeScale = false;
        // Starts disabled so Update and OnGUI do nothing until FadeIn or FadeOut enables the
        // component.
        enabled = false;
    }
     
    public void Update()
    {
        float deltaTime = 0f;
        if (ignoreTimeScale)
        {
            // Uses real time so fades still progress when Time.timeScale is 0.
            float realTime = Time.realtimeSinceStartup;
            float realDelta = realTime - m_lastTime;

            m_accumTime += Mathf.Max(0f, realDelta);
            // Rounds the accumulated time to whole milliseconds and keeps the remainder for later
            // frames. For example, 16.7 ms accumulated yields 0.017 s and carries -0.3 ms.
            deltaTime = 0.001f * Mathf.Round(m_accumTime * 1000f);
            m_accumTime -= deltaTime;

            // Caps a single step at one second. This also bounds the first frame, since m_lastTime
            // starts at 0.
            if (deltaTime > 1f) deltaTime = 1f;

            m_lastTime = Time.realtimeSinceStartup;
        }
        else
        {
            deltaTime = Time.deltaTime;
        }

        if (m_mode == FaderModes.FadeIn)
        {
            // FadeIn clears the tint: the value falls at m_cFadeInRate per second, and at 0 the
            // component raises OnFadeInEnd and disables itself.
            m_faderValue -= deltaTime * m_cFadeInRate;
            
            if (m_faderValue <= 0f)
            {
                m_faderValue = 0f;
                m_mode = FaderModes.None;

                SendMessage("OnFadeInEnd",null, SendMessageOptions.DontRequireReceiver);
                enabled = false;
            }
        }
        else if (m_mode == FaderModes.FadeOut)
        {
            // FadeOut covers the screen. At 1 it stops but stays enabled, so the opaque tint keeps
            // being drawn.
            m_faderValue += deltaTime * m_cFadeOutRate;
            
            if (m_faderValue >= 1f)
            {
                m_faderValue = 1f;
                m_mode = FaderModes.None;
                
                SendMessage("OnFadeOutEnd", null, SendMessageOptions.DontRequireReceiver);
            }
        }
        
        // The overlay ping-pongs: rising at m_fadeInTimeOverlay per second, then falling at
        // m_fadeOutTimeOverlay per second, forever until HideLoadOverlay. With 2.0 each half takes
        // 0.5 s. It only advances while the component is enabled.
        if (m_animationState == OverlayAnimationStates.FadeIn)
        {
            m_animationValue += deltaTime * m_fadeInTimeOverlay;
            
            if (m_animationValue >= 1.0f)
            {
                m_animationValue = 1.0f;
                m_animationState = OverlayAnimationStates.FadeOut;
                SendMessage("OnOverlayFadeInEnd", null, SendMessageOptions.DontRequireReceiver);
            }
        }
        else if (m_animationState == OverlayAnimationStates.FadeOut)
        {
            m_animationValue -= deltaTime * m_fadeOutTimeOverlay;
            
            if (m_animationValue <= 0f)
            {
                m_animationValue = 0f;
                m_animationState = OverlayAnimationStates.FadeIn;
                SendMessage("OnOverlayFadeOutEnd", null, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
    
    public void OnGUI()
    {
        if (!enabled) return;
        
        if (m_texture)
        {
            Color oldColor = GUI.color;
            GUI.color = m_cColor;
            
            // The tint uses the chosen colour's RGB with m_faderValue as alpha.
            Color newColor = new Color(m_cColor.r, m_cColor.g, m_cColor.b, m_faderValue);
            GUI.color = newColor;
            
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_texture);

            GUI.color = oldColor;
        }
        
        if (m_textureOverlay && m_animationState != OverlayAnimationStates.None)
        {
            Color oldColor = GUI.color;
            GUI.color = Color.white;
            
            Color newColor = new Color(Color.white.r, Color.white.g, Color.white.b, m_animationValue);
            GUI.color = newColor;
            
            // Draws the overlay at its native size, 10 pixels in from the bottom-right corner.
            GUI.DrawTexture(new Rect(Screen.width - m_textureOverlay.width - 10, Screen.height - m_textureOverlay.height - 10, m_textureOverlay.width, m_textureOverlay.height), m_textureOverlay);
            
            GUI.color = oldColor;
        }
    }
    
    public void ShowLoadOverlay()
    {
        m_animationState = OverlayAnimationStates.FadeIn;
        m_animationValue = 0.0f;
        SendMessage("OnFadeInBegin", null, SendMessageOptions.DontRequireReceiver);
    }
    
    public void HideLoadOverlay()
    {
        m_animationState = OverlayAnimationStates.None;
        SendMessage("OnFadeOutBegin", null, SendMessageOptions.DontRequireReceiver);
    }

    public void FadeIn()
    {
        this.FadeIn( m_color, m_fadeInTime );
    }

    public void FadeOut()
    {
        FadeOut(m_color, m_fadeOutTime);
    }
    
    public void FadeIn(Color p_color, float p_fadeInTime)
    {
        enabled = true;
        m_cColor = p_color;
        // A zero duration gives rate 0 and jumps the value straight to 0, so the next Update ends
        // the fade at once.
        m_cFadeInRate = (p_fadeInTime == 0f ? 0f : 1f / p_fadeInTime);
        m_faderValue = (p_fadeInTime == 0f ? 0f : m_faderValue);
        m_mode = FaderModes.FadeIn;
        SendMessage("OnFadeInBegin", null, SendMessageOptions.DontRequireReceiver);
    }

    public void FadeOut(Color p_color, float p_fadeOutTime)
    {
        enabled = true;
        m_cColor = p_color;
        m_cFadeOutRate = (p_fadeOutTime == 0f ? 0f : 1f / p_fadeOutTime);
        // A zero duration jumps straight to fully covered; otherwise the fade continues from the
        // current value, so reversing mid-fade causes no flicker.
        m_faderValue = ( p_fadeOutTime == 0f ? 1f : m_faderValue );
        m_mode = FaderModes.FadeOut;
        SendMessage("OnFadeOutBegin", null, SendMessageOptions.DontRequireReceiver);
    }
}

public class FrameRateGui : MonoBehaviour
{

    private float m_accFramesPerSecond = 0;
    private int m_countedFramesPerSecond = 0;
    /// <summary>
    /// The static fields let other code read the figures from FPS, AverageFPS, SPF and AverageSPF
    /// without a reference to the component.
    /// </summary>
    private static float m_avgFramesPerSecond = 0;

    //FrameRate
    private int m_frames = 0;
    private float m_framesTimeAcc = 0;
    private float m_framesUpdateInterval = 0.5f;
    private float m_framesNextUpdate = 0;

    //FrameTime
    private static float m_secondsPerFrame = 0;

    private float m_accSecondsPerFrame = 0;
    private int m_countedSecondsPerFrame = 0;
    private static float m_avgSecondsPerFrame = 0;


    private static float m_framesPerSecond = 0;
    public static float FPS
    {
        get { return m_framesPerSecond; }
    }

    public static float AverageFPS
    {
        get { return m_avgFramesPerSecond; }
    }


    public static float SPF
    {
        get { return m_secondsPerFrame; }
    }
    
    public static float AverageSPF
    {
        get { return m_avgSecondsPerFrame; }
    }


    public void Awake()
    {
        Reset();
    }

    public void Reset()
    {
        //FrameRate
        m_framesPerSecond = 0f;
        m_accFramesPerSecond = 0f;
        m_countedFramesPerSecond = 0;
        m_avgFramesPerSecond = 0f;



        m_frames = 0;
        m_framesTimeAcc = 0f;
        m_framesUpdateInterval = 0.5f;
        // The first FPS sample is taken half a second after Reset.
        m_framesNextUpdate = Time.time + m_framesUpdateInterval;

        //FrameTime
        m_secondsPerFrame = 0f;
        m_accSecondsPerFrame = 0f;
        m_countedSecondsPerFrame = 0;
        m_avgSecondsPerFrame = 0f;
    }
    

    public void Update()
    {
        //FrameRate
        m_frames++;
        // Time.deltaTime is already scaled by timeScale, so this ratio is the unscaled per-frame
        // rate. For example, 0.02 s at timeScale 1 adds 50.
        m_framesTimeAcc += Time.timeScale / Time.deltaTime;
        if (Time.time >= m_framesNextUpdate ) 
        {
            // FPS is the mean per-frame rate over the last 0.5 s window. AverageFPS is the mean of
            // all window values since Reset.
            m_framesPerSecond = m_framesTimeAcc / m_frames;
            m_framesNextUpdate = Time.time + m_framesUpdateInterval;
            m_framesTimeAcc = 0;
            m_frames = 0;

            m_accFramesPerSecond += m_framesPerSecond;
            m_countedFramesPerSecond++;
            m_avgFramesPerSecond = m_accFramesPerSecond / m_countedFramesPerSecond;
        }   

        //FrameTime
        m_secondsPerFrame = Time.deltaTime;
        m_accSecondsPerFrame += m_secondsPerFrame;
        m_countedSecondsPerFrame++;
        // AverageSPF averages every frame's deltaTime since Reset, not per window.
        m_avgSecondsPerFrame = m_accSecondsPerFrame / m_countedSecondsPerFrame;
    }
}

public class ButtonReceiver : MonoBehaviour
{
    public UIList m_list;

    /// <summary>
    /// NGUI click handler; passes this button's GameObject so the list can tell which entry was
    /// pressed.
    /// </summary>
    void OnClick()
    {
        if (m_list != null)
        {
            m_list.OnButtonClicked(this.gameObject);
        }
    }


}
