/*
 * Holds the input and animation state of a pet model on screen. Start sizes the sensing rectangle
 * to the current screen, gets the NBAnimation component and fills any missing rotation arguments.
 * The enable and disable methods switch mouse and touch sensing together, and OnPreTapRotComplete
 * plays the tap animation queued in tapAnim once a rotation ends.
 */
using UnityEngine;
using System.Collections;

public class PetModel : MonoBehaviour
{
    [SerializeField]
    private bool m_useMouse = true;
    [SerializeField]
    private bool m_useTouch = true;
    [SerializeField]
    private float m_rotateMag = 0.3f;

    /// <summary>
    /// Scaled from a 1920 by 1080 layout: on that screen it starts at (600, 216) and spans about
    /// 680 by 729 pixels.
    /// </summary>
    private Rect m_senseRange = new Rect(
        Screen.width*(600f/1920f),
        Screen.height*(216f/1080f),
        Screen.width*0.3542f,
        Screen.height*0.675f);
    
    private float m_xDiff = 0;
    private Vector2 m_lastTouchPos = new Vector2(-1, -1);
    private bool m_mouseDownInRange;
    private int m_flingCounter = 0;
    private float m_timer = 0;
    private float m_lastxDiff = 0;
    private float m_setLastXDiffTimer = 0;
    private bool m_switchingPet = false;
    private NBAnimation 					m_nbAnim;
    private System.Collections.Hashtable 	m_rotArgs;
    private int m_tapCounter = 0;
    private string originalAnimStr = string.Empty;
    private readonly float dizzyTimeLimit = 7f;


    private float m_tapAngryTimer = 0;
    [SerializeField]
    private float m_outtroMoveDisPerFrame = 0.2f;

    [SerializeField]
    private float m_introMoveDisPerFrame = 0.2f;

    public bool m_isBored = false;

    public Transform 	m_cachedTransform;

    public float playRndIdleAnimTimer = 0f;

    private bool isPlayingDizzy = false;
    private bool feedSoundPlayed = false;

    void Awake()
    {
        m_cachedTransform 					= transform;
    }

    // Use this for initialization
    void Start() 
    {
        // Recomputed here so the rectangle matches the screen size at Start rather than at
        // construction.
        m_senseRange = new Rect(
            Screen.width*(600f/1920f),
            Screen.height*(216f/1080f),
            Screen.width*0.3542f,
            Screen.height*0.675f);

        m_nbAnim = GetComponent<NBAnimation>();
        //init rotation args callback
        if(m_rotArgs == null)
        {
            m_rotArgs = new Hashtable();
        }
        // Only missing keys are added, so values set earlier are kept. The defaults are a 90
        // degree turn about y over 0.8 seconds, then a callback named OnOuttroRotComplete.
        if(!m_rotArgs.ContainsKey("rotation"))
        {
            m_rotArgs.Add("rotation", new Vector3(0,90,0));
        }
        if(!m_rotArgs.ContainsKey("time"))
        {
            m_rotArgs.Add("time", 0.8f);						
        }
        if(!m_rotArgs.ContainsKey("oncomplete"))
        {
            m_rotArgs.Add("oncomplete", "OnOuttroRotComplete");
        }

		m_tapAngryTimer = 0;
        m_tapCounter = 0;
    }

    private void CheckFling()
    {
    }

    public void DisableSenseMouseAndTouch()
    {
        m_useMouse = false;
        m_useTouch = false;
    }

    public void EnableSenseMouseAndTouch()
    {
        m_useMouse = true;
        m_useTouch = true;
    }

    private void FingerRotateModel(float p_xDiff)
    {
    }

    private void PreTapAnimRotate(string p_anim)
    {
    }

    private void OnPreTapRotComplete()
    {
        rotating = false;
        // The queued animation is cleared after playing so a later completion does not replay it.
        if(!string.IsNullOrEmpty(tapAnim))
        {
            m_nbAnim.Play(tapAnim);
        }
        tapAnim = string.Empty;
    }

    private string tapAnim = string.Empty;

    private float accumRot = 0;
    private float accumRotDizzyTimer = 0;
    private bool needToCountTime = false;
    private bool rotating = false;
    public void PlayAnim(string p_anim)
    {
    }
}
