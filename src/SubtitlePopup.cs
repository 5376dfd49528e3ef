/*
 * Shows a localized line of dialogue with a typewriter effect and can drive a mascot's face,
 * animation, sound and animation sequence. Show sets up the mascot and restarts DoAnimateText,
 * which appends one character or markup tag per step. OnPress and OnRelease speed up, complete and
 * finally close the text through the stored callback. Hide stops the mascot animation and
 * deactivates the popup.
 */
using UnityEngine;
using System.Collections;

public class SubtitlePopup : MonoBehaviour
{
    public NBUILocalize m_subtitle;
    public Transform m_offset;
    public UIAnchor m_anchor;
    public UISprite m_spriteArrow;
    public UISprite m_spriteOverlay;
    public float m_defaultTextSpeed = 10f;

    /// <summary>
    /// Called by OnClose only after the text has been marked done.
    /// </summary>
    PopupCallback m_onClose;
    protected Transform m_mascot;
    protected string m_text;
    protected UILabel m_label;
    protected CutsceneAnimSq m_animSequence;    // m_mascot 's animation sequencer, every mascot has this sequencer
    /// <summary>
    /// Characters per second; reset from m_defaultTextSpeed and multiplied by 5 while the popup is
    /// pressed.
    /// </summary>
    float m_textSpeed;
    /// <summary>
    /// Set once the full text is shown and released; a release while it is true calls OnClose.
    /// </summary>
    bool m_done;
    bool m_pressed;

    void OnEnable()
    {
    }
    
    void Awake()
    {
        Dbg.Assert(m_subtitle, "Missing reference.");
        Dbg.Assert(m_offset, "Missing reference.");
        Dbg.Assert(m_anchor, "Missing reference.");
        Dbg.Assert(m_spriteOverlay, "Missing reference.");
        
        // Button messages without a target are pointed at this object, so their messages reach
        // this popup.
        UIButtonMessage[] buttonMessages = gameObject.GetComponents<UIButtonMessage>();
        foreach(UIButtonMessage clickMessage in buttonMessages) {
            if(!clickMessage.target) {
                clickMessage.target = this.gameObject;
            }
        }

        m_label = m_subtitle.GetComponent<UILabel>();
        Dbg.Assert(m_label, "Missing reference.");

        Reset();
    }
    
    void Reset()
    {
        m_textSpeed = m_defaultTextSpeed;
    }

    public void SetSubtitle(string p_text)
    {
        if(null != m_subtitle) {
            m_subtitle.Key = p_text;
        }
    }
    
    void OnClose()
    {
        if(m_onClose != null && m_done) {
            m_onClose();
        }
    }
    
    public void Show(string p_text, bool p_showMascot = true, string p_mascotAnimName = "Idle01", string p_mascotFaceName = "Default", string p_soundName = "", PopupCallback p_onClose = null, bool p_isTutorial = false)
    {
        // Activates the whole hierarchy if it was inactive, so the coroutine started below can
        // run.
        if(!gameObject.active) {
            gameObject.SetActiveRecursively(true);
        }

        if(m_label) {
            m_label.text = string.Empty;
        }

        m_text = SingletonComponent<NBLocalization>.Instance.Get(p_text);
        m_onClose = p_onClose;
        
        if(p_showMascot) {
            if(!m_mascot) {
                // The mascot is found by name once and cached for later calls.
                m_mascot = TransformExtension.FindInHierarchy(transform, "Mascot");
                Dbg.Assert(m_mascot, "Missing reference.");
            }
            
            if(m_mascot) {
                // Face
                if(p_mascotFaceName != string.Empty) {
                    MascotFacial mascotFacial = m_mascot.GetComponentInChildren<MascotFacial>();
                    Dbg.Assert(mascotFacial, "Missing reference.");
                    if(mascotFacial) {
                        // In tutorials the facial component is disabled while its face type is
                        // still set; Enum.Parse throws if the name is not a FaceType member.
                        mascotFacial.enabled = !p_isTutorial;
                        mascotFacial.faceType = (MascotFacial.FaceType)System.Enum.Parse(typeof(MascotFacial.FaceType), p_mascotFaceName); 
                    }
                }
                
                // Animation
                if(p_isTutorial && p_mascotAnimName != string.Empty) {
                    // The named animation plays only in tutorials, while the sequencer below is
                    // enabled only outside them.
                    Animation mascotAnimation = m_mascot.GetComponentInChildren<Animation>();
                    Dbg.Assert(mascotAnimation, "Missing reference.");
                    if(mascotAnimation) {
                        StartCoroutine( mascotAnimation.Play(p_mascotAnimName, true) );
                    }
                }
                
                // Sound
                if(p_soundName != string.Empty && SingletonComponent<SoundManager>.Instance) {
                    SingletonComponent<SoundManager>.Instance.PlayPlaylist(p_soundName);
                }

                // Animation sequence
                if(null == m_animSequence) {
                    m_animSequence = m_mascot.GetComponent<CutsceneAnimSq>();
                }
                if(null != m_animSequence) {
                    m_animSequence.enabled = !p_isTutorial;
                }
            }
        }

        m_done = false;
        // Stopping by name first restarts the text rather than running two copies; StopCoroutine
        // with a string only stops coroutines started with the same string.
        StopCoroutine("DoAnimateText");
        StartCoroutine("DoAnimateText");
    }
    
    IEnumerator DoAnimateText()
    {
        if(!m_label) {
            yield break;
        }

        int i = 0;
        bool pressed = false;
        bool coloring = false;
        // Each pass waits 1/m_textSpeed seconds of real time, unaffected by Time.timeScale: at the
        // default 10 that is 0.1 s per character, and 0.02 s while pressed.
        while(m_label.text.Length < m_text.Length) {
            // Speed up animation
            if(pressed != m_pressed) {
                pressed = m_pressed;
                m_textSpeed = m_defaultTextSpeed * (pressed ? 5 : 1);
            }
            
            // Update per second
            float nextTime = Time.realtimeSinceStartup + 1f / m_textSpeed;
            while(Time.realtimeSinceStartup < nextTime) {
                yield return null;
            }
            
            // Show text
            if(m_label.text.Length >= m_text.Length) {
                // The length is checked again after the wait because OnRelease may have filled in
                // the whole text meanwhile.
                break;
            }

            char ch = m_text[i];
            // A bracketed tag is added in one step: a three-character tag such as "[-]" alone, a
            // longer tag together with the character after it. i is moved past everything copied.
            if(ch == '[') {
                int start = i;
                int end = m_text.IndexOf(']', start);
                int length = (end - start + 1);
                string str = string.Empty;
                
                i = end;
                if(length == 3) {
                    str = m_text.Substring(start, length);
                    if(str[1] == '-') {
                        // Default color + default size
                        coloring = false;
                    }
                }
                else if(length > 3) {
                    i++;
                    str = m_text.Substring(start, length);
                    str = str += m_text[i];
                    coloring = true;
                }

                m_label.text = m_label.text + str;
            }
            else {
                m_label.text = m_label.text + ch;
            }
            
            i++;
        }

        // Wait user's click if this loop was broken by user click
        if(!m_pressed) {
            m_done = true;
        }

        // Restores the default speed so a press held at the end does not carry into the next Show.
        Reset();
    }

    void OnPress(bool isPressed)
    {
        m_pressed = isPressed;
        if(!m_pressed) {
            OnRelease();
        }
    }
    
    /// <summary>
    /// The first release while the text is still typing shows all of it; a release on fully shown
    /// text marks it done, and the release after that calls OnClose.
    /// </summary>
    void OnRelease()
    {
        if(!m_done) {
            if(m_label.text.Length == m_text.Length) {
                m_done = true;
            } else {
                m_label.text = m_text;
            }
        } else {
            OnClose();
        }
    }
    
    public void Hide()
    {
        if(m_mascot) {
            Animation mascotAnimation = m_mascot.GetComponentInChildren<Animation>();
            if(mascotAnimation) {
                mascotAnimation.Stop();
            }
        }

        Reset();
        // Deactivating the object also stops the running text coroutine.
        gameObject.SetActiveRecursively(false);
    }
}
