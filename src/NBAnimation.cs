using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NBAnimation : MonoBehaviour
{
    #region Private attributes
    bool m_isPlaying;
    AnimationState m_currentAnim;
    bool m_pause;
    string m_currentAnimName = string.Empty;
    Dictionary<string, Dictionary<float, List<AnimationEvent>>> m_animEvents;
    string[] m_animList;
    float m_timeScale = 1.0f;
    float m_animSpeed = 1.0f;
    float m_fixedUpdateTime;
    bool m_fixedUpdate;
    List<string> m_aliasList;
    #endregion

    #region Public attributes
    public string m_animationConfig = string.Empty;
    #endregion

    #region Properties
    public AnimationState CurrentAnim
    {
        get { return m_currentAnim; }
    }

    public string CurrentAnimName
    {
        get
        {
            // The name is reported only while a state is held, so a name left after failure is
            // hidden.
            if (m_currentAnim == null)
                return string.Empty;
            else
                return m_currentAnimName;
        }
    }

    public bool IsPaused
    {
        get { return m_pause; }
    }

    public bool IsPlaying
    {
        get { return m_currentAnim != null && m_isPlaying; }
    }

    public float TimeScale
    {
        set
        {
            if (m_currentAnim != null)
            {
                // The stored state speed is set to config speed × scale on every call. If the new
                // speed is read back through the indexer, and that returns the same state as
                // m_currentAnim, the previous scale becomes part of the base it reads.
                m_currentAnim.speed = this[m_currentAnimName].speed * value;
                if (m_fixedUpdate)
                {
                    // Keeps the fixed-frame-rate base speed in step, so Update's throttling uses
                    // the scaled speed.
                    m_animSpeed = m_currentAnim.speed;
                }
            }
            // A negative value falls back to 1, but the current animation's speed has already been
            // set from the negative value above. Zero is accepted and stored.
            if (value < 0.0f)
            {
                Dbg.LogWarn("The value of NBAnimation.TimeScale cannot be minus or zero.", Dbg.NBLogType.COMMON_WARNING);
                // Recursive set with 1, which then runs the speed update again using 1.
                TimeScale = 1.0f;
            }
            else
            {
                m_timeScale = value;
            }
        }
        get
        {
            return m_timeScale;
        }
    }

    public float RemainingPlayTime
    {
        get
        {
            // Guards against dividing by zero or by a negative rate.
            if (m_currentAnim == null || m_currentAnim.speed <= 0.0f || m_timeScale == 0.0f)
            {
                return 0.0f;
            }
            // Remaining time in seconds at the effective rate. The state speed already includes
            // the scale. Example: length 2, time 0.5, configured speed 1, scale 2 gives 1.5 / 2 = 0.75.
            return (m_currentAnim.length - m_currentAnim.time) / m_currentAnim.speed;
        }
    }

    public string[] AnimationList
    {
        get { return m_animList; }
    }

    public string ConfigFile
    {
        get
        {
            return m_animationConfig;
        }
        set
        {
            m_animationConfig = value;
        }
    }

    /// <summary>
    /// Getter of the AnimationState.
    /// </summary>
    /// <param name="p_alias">
    /// The animation alias.<see cref="AnimationState"/>
    /// </param>
    /// <returns>
    /// A AnimationState which matches the alias.<see cref="AnimationState"/>
    /// </returns>
    public AnimationState this[string p_alias]
    {
        get
        {
            AnimationState state = animation[p_alias];
            return state;
        }
    }
    #endregion

    #region MonoBehaviour.

    void Awake()
    {
        if (m_animEvents == null)
        {
            m_animEvents = new Dictionary<string, Dictionary<float, List<AnimationEvent>>>();
        }

        // Config must be parsed before the list is built, so that loaded, removed and aliased
        // clips are reflected in AnimationList.
        if (m_animationConfig != string.Empty)
        {
            ParseConfig();
        }

        // Get animation list
        List<string> strList = new List<string>();
        foreach (AnimationState state in animation)
        {
            strList.Add(state.name);
        }
        m_animList = strList.ToArray();

        // Set clip to null.
        animation.Stop();
        animation.clip = null;
    }

    void Start()
    {
    }
    #endregion

    #region functions.
    /// <summary>
    ///   <para>Add clip to an animation.</para>
    /// </summary>
    /// <param name="p_clipPath">The path of the animation clip.</param>
    /// <param name="p_clipName">The clip name you want to name in it.</param>
    /// <returns>The animation clip you added.</returns>
    public AnimationClip AddAnimationClip(string p_clipPath, string p_clipName)
    {
        AnimationClip retClip = null;

        if (animation[p_clipName] == null)
        {
            string clipPath = p_clipPath;
            retClip = Resources.Load(clipPath, typeof(AnimationClip)) as AnimationClip;
            if (retClip == null)
            {
                Dbg.LogError("Unable to load animation clip: " + clipPath + ". Either the resource doesn't exist or the data is invalid.", Dbg.NBLogType.COMMON_ERROR);
                return null;
            }
            animation.AddClip(retClip, p_clipName);
        }
        else
        {
            retClip = this[p_clipName].clip;
            Dbg.LogWarn(gameObject + " already had animation with name " + p_clipName + " registered.", Dbg.NBLogType.COMMON_WARNING);
        }

        return retClip;
    }

    /// <summary>
    ///  This function is for add event to NBAnimation by the given string param.
    ///  Here is the string explain:
    ///  [functionName, variableType, Value, Time], appending ',' between each label.
    ///    o Label 1 = The event function name on the script which is linked on animated object.
    ///    o Label 2 = The type of the Value. Including int, float, string. (Without quotation mark)
    ///    o Label 3 = The value of the Parameter. The value need to be accord with the type of Type. Value is what is path to the EventFunction.
    ///    o Label 4 = The time of this event happened.
    ///  Example: AnimEvent = "[EventFunction,float,1.0,0.5]"
    /// </summary>
    /// <param name="p_clipName">Clip name of the animation.</param>
    /// <param name="p_eventString">Event string of the animation which should follow the format.</param>
    public void AddAnimEvent(string p_clipName, string p_eventString, bool isFrameBase = false)
    {
        AnimationEvent animEvent = new AnimationEvent();
        bool ret = true;
        string debugStr = "Unable to parse animation event. Animation: " + p_clipName + ", Event String: " + p_eventString + ".";

        // Do-While(false) program flow.
        for (int i = 0; i < 1; i++)
        {
            // Strips only the surrounding brackets. Fields are split on commas, so a string
            // parameter cannot contain a comma.
            string str = p_eventString.Trim(new char[] { '[', ']' });
            string[] strs = str.Split(',');

            if (strs.Length != 4)
            {
                debugStr += " Invalid event string!";
                break;
            }
            AnimationState animState = this[p_clipName];
            if (animState == null)
            {
                debugStr += " Invalid animation!";
                break;
            }

            string funcName = strs[0];
            string paraType = strs[1];
            string para = strs[2];
            float eventTime = 0.0f;

            animEvent.functionName = funcName;
            if (!float.TryParse(strs[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out eventTime))
            {
                debugStr += " Invalid event time!";
                break;
            }

            // Frame-based times are divided by the clip's frame rate. Example: frame 15 at 30 fps
            // gives 0.5 s. With a frame rate of 0 or less, the number is used as seconds.
            if (isFrameBase && animState.clip.frameRate > 0)
            {
                animEvent.time = eventTime / animState.clip.frameRate;
            }
            else
            {
                animEvent.time = eventTime;
            }

            // An unrecognised type is not an error. The event is added with only its function name
            // and time.
            if (paraType == "string")
            {
                animEvent.stringParameter = para;
            }
            else if (paraType == "int")
            {
                int intPara = 0;
                if (!int.TryParse(para, out intPara))
                {
                    debugStr += " Invalid parameter!";
                    break;
                }
                animEvent.intParameter = intPara;
            }
            else if (paraType == "float")
            {
                float floatPara = 0.0f;
                if (!float.TryParse(para, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatPara))
                {
                    debugStr += " Invalid parameter!";
                    break;
                }
                animEvent.floatParameter = floatPara;
            }

            // ret starts true and is cleared only when every check passes, so true here means
            // failure.
            ret = false;
        }

        if (!ret)
        {
            AddAnimEvent(p_clipName, animEvent);
        }
        else
        {
            Dbg.LogWarn(debugStr, Dbg.NBLogType.COMMON_WARNING);
        }
    }
    /// <summary>
    /// Adds the anim event.
    /// </summary>
    /// <param name="p_clipName">
    /// The animation clip name.
    /// </param>
    /// <param name="p_event">
    /// The event of the animation.<see cref="UnityEngine.AnimationEvent"/>
    /// </param>
    public void AddAnimEvent(string p_clipName, AnimationEvent p_event)
    {
        AnimationState animState = this[p_clipName];
        if (animState == null)
        {
            Dbg.LogError(gameObject + " has no registered animation by the name: " + p_clipName, Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        Dictionary<float, List<AnimationEvent>> animEventDC = null;
        AnimationClip clip = animState.clip;
        if (m_animEvents.ContainsKey(p_clipName))
        {
            animEventDC = m_animEvents[p_clipName];
        }
        else
        {
            animEventDC = new Dictionary<float, List<AnimationEvent>>();
            m_animEvents.Add(p_clipName, animEventDC);
        }

        List<AnimationEvent> animEventList = null;
        // Events are grouped by exact float time. GetEventTime returns the group key of the first
        // matching function name it finds; with duplicate names, which one is found depends on
        // dictionary order.
        if (animEventDC.ContainsKey(p_event.time))
        {
            animEventList = animEventDC[p_event.time];
        }
        else
        {
            animEventList = new List<AnimationEvent>();
            animEventDC.Add(p_event.time, animEventList);
        }

        // Added both to the clip and to the local table. Because the clip is shared, the event
        // also fires on other users of the same clip.
        clip.AddEvent(p_event);
        animEventList.Add(p_event);
    }

    /// <summary>
    ///  Get time of the event.
    /// </summary>
    /// <param name="p_clipName">The animation that contains the event.</param>
    /// <param name="p_eventName">The event to get the time.</param>
    /// <returns></returns>
    public float GetEventTime(string p_clipName, string p_eventName)
    {
        if (!m_animEvents.ContainsKey(p_clipName))
        {
            Dbg.LogError(p_clipName + " does not have event registered.", Dbg.NBLogType.COMMON_ERROR);
            return -1.0f;
        }

        Dictionary<float, List<AnimationEvent>> animEvents = m_animEvents[p_clipName];

        foreach (KeyValuePair<float, List<AnimationEvent>> kvp in animEvents)
        {
            foreach (AnimationEvent animEvent in kvp.Value)
            {
                if (animEvent.functionName == p_eventName)
                {
                    return kvp.Key;
                }
            }
        }
        Dbg.LogError("Cannot find event '" + p_eventName + "' in animation clip '" + p_clipName + "'.", Dbg.NBLogType.COMMON_ERROR);
        return -1.0f;
    }

    /// <summary>
    ///   <para>Get the play length of an animation.</para>
    /// </summary>
    /// <returns></returns>
    public float GetAnimLength(string p_anim)
    {
        // Divides by the configured speed, so a speed of zero gives infinity. A missing name
        // throws.
        return this[p_anim].length / this[p_anim].speed;
    }

    /// <summary>
    /// Gets the current normalize time of the animation .
    /// </summary>
    /// <returns>
    /// The if non animation is playing, zero will be return out, otherweis, the time will be return.
    /// </returns>
    public float GetCurrentAnimNormalizeTime()
    {
        if (m_currentAnim == null)
        {
            return 0.0f;
        }

        return m_currentAnim.normalizedTime;
    }

    bool IsCurrentAnimEnd()
    {
        return (m_currentAnim == null) ||
            (m_currentAnim.wrapMode != WrapMode.Loop &&
            m_currentAnim.wrapMode != WrapMode.PingPong &&
            m_currentAnim.normalizedTime >= 1.0f);
    }

    #endregion

    #region Parsing functions
    void OnEnable()
    {
        Pause(false);
    }

    void OnDisable()
    {
        Pause(true);
    }

    void OnDestroy()
    {
        if (m_animEvents != null)
        {
            foreach (KeyValuePair<string, Dictionary<float, List<AnimationEvent>>> kvp in m_animEvents)
            {
                foreach (KeyValuePair<float, List<AnimationEvent>> animEvents in kvp.Value)
                {
                    animEvents.Value.Clear();
                }
                kvp.Value.Clear();
            }
            m_animEvents.Clear();
            m_animEvents = null;
        }
        RemoveAllClips();
    }

    /// <summary>
    /// Parses the current config file.
    /// </summary>
    public void ParseConfig()
    {
        ParseConfig(m_animationConfig);
    }

    /// <summary>
    /// Parses the given config file and change animation attribute.
    /// </summary>
    /// <param name="p_config">
    /// The config file name.
    /// </param>
    public void ParseConfig(string p_config)
    {
        Dbg.Log("Parsing config: " + p_config, Dbg.NBLogType.COMMON_LOG);

        TextAsset file = Resources.Load(p_config, typeof(TextAsset)) as TextAsset;
        if (file == null)
        {
            Dbg.LogError(p_config + " does not exist.", Dbg.NBLogType.COMMON_ERROR);
            // A config failure disables the component; lines that came before the error remain
            // applied.
            enabled = false;
            return;
        }

        string str = file.text.ToString();
        // Splitting on both CR and LF leaves empty entries for CRLF line ends, and these are
        // skipped below. A line must match a section header exactly, with no surrounding spaces.
        string[] strs = str.Split('\r', '\n');
        if (strs == null || strs.Length == 0)
        {
            Dbg.LogError("Config file \"" + p_config + "\" is empty.", Dbg.NBLogType.COMMON_ERROR);
            enabled = false;
            return;
        }
        string state = string.Empty;
        string path = string.Empty;
        int lineCount = 0;
        foreach (string line in strs)
        {
            lineCount++;
            if (line == string.Empty || line[0] == '#')
            {
                continue;
            }
            else if (line == "[resource]")
            {
                state = "res";
            }
            else if (line == "[remove]")
            {
                state = "rmv";
            }
            else if (line == "[clip]")
            {
                state = "clp";
            }
            else if (line == "[alias]")
            {
                state = "als";
            }
            else if (line == "[event]")
            {
                state = "evt";
            }
            else if (line == "[event_frame]")
            {
                state = "evt_frame";
            }
            else if (line == "[wrap_mode]")
            {
                state = "wrp";
            }
            else if (line == "[speed]")
            {
                state = "spd";
            }
            else if (line == "[layer]")
            {
                state = "lyr";
            }
            else
            {
                string[] vars = line.Split('=');
                // Lines in the remove section may omit '='; the whole line is then taken as the
                // clip name.
                if (state != "rmv" && vars.Length != 2)
                {
                    Dbg.LogError("Parsing error at line " + lineCount + ". : Unknown token \"" + line + "\"", Dbg.NBLogType.COMMON_ERROR);
                    enabled = false;
                    return;
                }
                string animName = vars[0];

                if (state == "res")
                {
                    if (vars[0] == "path")
                    {
                        path = vars[1];
                    }
                }
                else if (state == "rmv")
                {
                    if (this[vars[0]] != null)
                    {
                        animation.RemoveClip(vars[0]);
                    }
                }
                else if (state == "clp")
                {
                    // The clip path is the last resource path plus the value, so a [resource] path
                    // line must come before the [clip] lines that use it.
                    AddAnimationClip(path + vars[1], vars[0]);
                }
                else if (state == "als")
                {
                    // The config format is alias=name, so the arguments are swapped.
                    RenameClip(vars[1], vars[0]);
                }
                else if (state == "evt")
                {
                    AddAnimEvent(animName, vars[1]);
                }
                else if (state == "evt_frame")
                {
                    AddAnimEvent(animName, vars[1], true);
                }
                else
                {
                    AnimationState thisState;
                    if (state == "wrp")
                    {
                        thisState = this[animName];
                        if (thisState == null)
                        {
                            continue;
                        }
                        if (vars[1] == "Once")
                        {
                            thisState.wrapMode = WrapMode.Once;
                        }
                        else if (vars[1] == "Loop")
                        {
                            thisState.wrapMode = WrapMode.Loop;
                        }
                        else if (vars[1] == "Clamp")
                        {
                            // Clamp is mapped to Once.
                            thisState.wrapMode = WrapMode.Once;
                        }
                        else if (vars[1] == "ClampForever")
                        {
                            thisState.wrapMode = WrapMode.ClampForever;
                        }
                        else if (vars[1] == "PingPong")
                        {
                            thisState.wrapMode = WrapMode.PingPong;
                        }
                        else
                        {
                            Debug.LogError("Parsing error at line " + lineCount + ". : Invalid wrapping mode: " + vars[1]);
                        }
                    }
                    else if (state == "spd")
                    {
                        thisState = this[animName];
                        // Unlike wrap modes, unknown names and bad numbers here are not guarded
                        // and throw.
                        thisState.speed = float.Parse(vars[1], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (state == "lyr")
                    {
                        thisState = this[animName];
                        thisState.layer = int.Parse(vars[1]);
                    }
                }
            }
        }
    }
    #endregion

    #region Playing animation functions

    /// <summary>
    /// Pause the animations. When a MonoBehaviour is disabled, the animation will pause too.
    /// </summary>
    /// <param name="p_pause">
    /// If true, animations will be paused, else, the animations will play as usual.
    /// </param>
    public void Pause(bool p_pause)
    {
        if (m_currentAnim != null)
        {
            // Disabling the state freezes it in place. A pause set with no current animation is
            // not applied to a later Play.
            m_currentAnim.enabled = !p_pause;
        }
        m_pause = p_pause;
    }

    /// <summary>
    ///   <para>Plays an animation.</para>
    /// </summary>
    /// <param name="p_anim"></param>
    public AnimationState Play(string p_anim)
    {
        return Play(p_anim, 0.3f, false);
    }

    public AnimationState Play(string p_anim, float p_fadeLength)
    {
        return Play(p_anim, p_fadeLength, false);
    }

    /// <summary>
    /// Plays an animation.
    /// </summary>
    /// <param name="p_anim">
    /// The animation which going to play.
    /// </param>
    /// <param name="p_fadeLength">
    /// Animation fading time.
    /// </param>
    /// <param name="p_needRewind">
    /// Whether rewind the animation or not.
    /// </param>
    /// <returns>
    /// The animation you play.
    /// </returns>
    public AnimationState Play(string p_anim, float p_fadeLength, bool p_needRewind)
    {
        if (string.IsNullOrEmpty(p_anim))
        {
            Dbg.LogWarn("Animation name is emptied.", Dbg.NBLogType.COMMON_WARNING);
            return null;
        }
        if (animation[p_anim] == null)
        {
            Dbg.LogWarn("Cannot play " + p_anim + " , because, it cannot be found.", Dbg.NBLogType.COMMON_WARNING);

            return null;
        }

        Dbg.Log(gameObject + " is playing animation: " + p_anim, Dbg.NBLogType.COMMON_LOG);

        if (p_needRewind)
        {
            // Rewinding happens before the cross-fade so the new clip starts from time 0.
            animation.Rewind(p_anim);
        }
        m_isPlaying = true;
        m_fixedUpdate = false;
        // PlayNow with a queued cross-fade returns a new state to drive, which is not necessarily
        // the registered state itself. Its speed is therefore set from the registered state's
        // speed times the scale.
        m_currentAnim = animation.CrossFadeQueued(p_anim, p_fadeLength, QueueMode.PlayNow);
        m_currentAnim.speed = this[p_anim].speed * m_timeScale;
        m_currentAnimName = p_anim;
        // DontRequireReceiver means parents without an OnAnimBegin handler are not an error.
        SendMessageUpwards("OnAnimBegin", p_anim, SendMessageOptions.DontRequireReceiver);
        return m_currentAnim;
    }

    public AnimationState PlayFixedFrameRate(string p_anim, float p_fadeLength, float p_fps)
    {
        AnimationState retState = Play(p_anim, p_fadeLength);
        if (null == retState)
        {
            return null;
        }

        // A zero fps would divide by zero below. In this case, and for a non-positive length, the
        // animation still plays, but null is returned and fixed mode is not enabled.
        if (0 == p_fps)
        {
            return null;
        }

        if (retState.length <= 0)
        {
            return null;
        }

        // Target seconds per frame. Example: 30 fps gives about 0.0333.
        m_fixedUpdateTime = 1.0f / p_fps;
        m_fixedUpdate = true;
        m_animSpeed = retState.speed;

        return retState;
    }

    /// <summary>
    /// Plays an animation and pending until finish or time is out.
    /// </summary>
    /// <param name="p_anim">
    /// The animation you wish to play.
    /// </param>
    /// <returns></returns>
    public IEnumerator PlayAndWait(string p_anim)
    {
        return PlayAndWait(p_anim, 0.3f, 0);
    }
    public IEnumerator PlayAndWait(string p_anim, float p_fadeLength)
    {
        return PlayAndWait(p_anim, p_fadeLength, 0);
    }

    /// <summary>
    /// Plays an animation and pending until finish or time is out.
    /// </summary>
    /// <param name="p_anim">
    /// The animation you wish to play.
    /// </param>
    /// <param name="p_fadeLength">
    /// Animation fading time.
    /// </param>
    /// <param name="p_waitTime">
    /// The time length you wish to wait for.
    /// </param>
    /// <returns></returns>
    public IEnumerator PlayAndWait(string p_anim, float p_fadeLength, float p_waitTime)
    {
        Play(p_anim, p_fadeLength);
        if (p_waitTime > 0)
        {
            Waiter waiter = new Waiter();
            yield return StartCoroutine(waiter.WaitUntil(p_waitTime, false));
        }
        else
        {
            // Waits until the clip ends or another Play replaces the current name. Looping clips
            // never end by themselves.
            while (IsPlaying && m_currentAnimName == p_anim)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Plays a combination of animation by specific mixing transform and blending it.
    /// </summary>
    /// <param name="p_mixAnim">
    /// The animation name you want to mix and play.
    /// </param>
    /// <param name="p_target">
    /// The specific mixing transform.
    /// </param>
    /// <param name="p_wrapMode">
    /// The animation wrapping mode.
    /// </param>
    /// <param name="addLayer">
    /// Animation layer mixed offset.
    /// </param>
    public void BlendMixedAnimOnTarget(string p_mixAnim, Transform p_target, WrapMode p_wrapMode, int addLayer)
    {
        // The temporary state's name is derived from the clip name and the target name. Calling
        // this twice with the same pair adds a clip under the same name again.
        string tmpStr = p_mixAnim + "_temp_" + p_target.name;
        animation.AddClip(animation[p_mixAnim].clip, tmpStr);
        // Placed two layers above the current animation, plus the extra offset, so it sits over
        // PlayMixedAnimOnTarget's +1 layer. This requires a current animation; CurrentAnim must
        // not be null.
        animation[tmpStr].layer = CurrentAnim.layer + 2 + addLayer;
        animation[tmpStr].blendMode = AnimationBlendMode.Blend;
        animation[tmpStr].AddMixingTransform(p_target, true);//The second param determins you wish to combine children animation or not.
        // Starts at a low weight so the coroutine ramps it up toward 1 instead of popping in.
        animation[tmpStr].weight = 0.1f;
        animation[tmpStr].enabled = true;
        animation[tmpStr].wrapMode = WrapMode.Loop;
        
        StartCoroutine(BlendMixedAnimOnTargetByTime(tmpStr));
    }
    /// <summary>
    /// Plays a combination of animation by specific mixing transform and blending it.
    /// </summary>
    /// <param name="p_mixAnim">
    /// The animation name you want to mix and play.
    /// </param>
    /// <param name="p_target">
    /// The specific mixing transform.
    /// </param>
    /// <param name="p_wrapMode">
    /// The animation wrapping mode.
    /// </param>
    public void BlendMixedAnimOnTarget(string p_mixAnim, Transform p_target, WrapMode p_wrapMode)
    {
        BlendMixedAnimOnTarget(p_mixAnim, p_target, p_wrapMode, 0);
    }
    IEnumerator BlendMixedAnimOnTargetByTime(string p_anim)
    {
        float tempWeight = animation[p_anim].weight;
        while (tempWeight < 1.0f)
        {
            // Ramps at 3 per second, so going from 0.1 to 1 takes about 0.3 s of frame time. The
            // loop resumes each fixed update but adds the frame delta each time.
            tempWeight += Time.deltaTime * 3.0f;
            if (tempWeight >= 1.0f)
            {
                animation[p_anim].weight = 1.0f;
            }
            else
            {
                animation[p_anim].weight = tempWeight;
            }
            yield return new WaitForFixedUpdate();
        }
        animation.Blend(p_anim);
    }

    /// <summary>
    /// Plays a specific animation on target.
    /// </summary>
    /// <param name="p_mixAnim">
    /// The animation you wish to play.
    /// </param>
    /// <param name="p_target">
    /// The specific transform.
    /// </param>
    /// <param name="p_wrapMode">
    /// The animation wrapping mode.
    /// </param>
    public void PlayMixedAnimOnTarget(string p_mixAnim, Transform p_target, WrapMode p_wrapMode)
    {
        string tmpStr = p_mixAnim + "_temp_" + p_target.name;
        animation.AddClip(animation[p_mixAnim].clip, tmpStr);
        // One layer above the current animation, so the mixed body part overrides it.
        animation[tmpStr].layer = CurrentAnim.layer + 1;
        animation[tmpStr].blendMode = AnimationBlendMode.Blend;
        animation[tmpStr].AddMixingTransform(p_target, true);//The second param determins you wish to combine children animation or not.
        animation[tmpStr].weight = 1.0f;
        animation[tmpStr].enabled = true;
        animation[tmpStr].wrapMode = WrapMode.Loop;
        
        animation.CrossFadeQueued(tmpStr);
    }
    /// <summary>
    /// Stop a mixed animation immediately
    /// </summary>
    /// <param name="p_anim">
    /// The anim need to stop.
    /// </param>
    /// <param name="p_transform">
    /// The mixing transform of the animation.
    /// </param>
    public void StopMixedAnimImmediately(string p_anim, Transform p_transform)
    {
        animation[p_anim].weight = 0.0f;
    }
    /// <summary>
    /// Stop a mixed animation smouthly.
    /// </summary>
    /// <param name="p_anim">
    /// The anim need to stop.
    /// </param>
    /// <param name="p_transform">
    /// The mixing transform of the animation.
    /// </param>
    public void StopSmoothly(string p_anim, Transform p_transform)
    {
        StartCoroutine(StopMixedAnimByTime(p_anim, p_transform));
    }
    IEnumerator StopMixedAnimByTime(string p_anim, Transform p_transform)
    {
        float tempWeight = animation[p_anim].weight;
        while (tempWeight > 0.0f)
        {
            // Fades out at 2 per second, so a full-weight mix takes about 0.5 s. The state is left
            // registered at weight 0.
            tempWeight -= Time.deltaTime * 2.0f;
            if (tempWeight <= 0.0f)
            {
                animation[p_anim].weight = 0.0f;
            }
            else
            {
                animation[p_anim].weight = tempWeight;
            }
            yield return new WaitForFixedUpdate();
        }
    }


    /// <summary>
    /// Plays an animation on NBAnimation.
    /// </summary>
    /// <param name="p_anim">
    /// The animation you wish to play.
    /// </param>
    /// <param name="p_fadeLength">
    /// Animatiom blending length.
    /// </param>
    /// <param name="p_fixedFPS">
    /// The frame rate of the animation.
    /// </param>
    /// <returns></returns>
    public IEnumerator PlaySequence(string p_anim, float p_fadeLength = 0.3f, float p_fixedFPS = 0)
    {
        Dbg.Log("Playing animation: " + p_anim, Dbg.NBLogType.COMMON_LOG);
        AnimationState waitingAnim = null;

        if (p_fixedFPS > 0)
        {
            waitingAnim = PlayFixedFrameRate(p_anim, p_fadeLength, p_fixedFPS);
        }
        else
        {
            waitingAnim = Play(p_anim, p_fadeLength);
        }

        if (waitingAnim == null)
        {
            yield break;
        }

        // Captures the speed already multiplied by the time scale, so restoring it later does not
        // apply the scale a second time.
        float speed = waitingAnim.speed;
        waitingAnim.speed = 0.0f;

        while (waitingAnim != null)
        {

            // The clip is held at its first frame (speed 0) until the cross-fade brings its weight
            // to 1, and only then is the saved speed restored. If the state never reaches full
            // weight, this coroutine keeps waiting.
            if (waitingAnim.weight >= 1.0f)
            {
                waitingAnim.speed = speed;
                break;
            }
            yield return null;
        }

    }
    public IEnumerator Wait()
    {
        while (IsPlaying)
        {
            yield return null;
        }
    }
    #endregion

    #region Animation helper functions.
    public void RenameClip(string p_name, string p_alias)
    {
        AnimationState state = this[p_name];
        if (state == null)
        {
            Dbg.LogWarn("Cannot find animation name " + p_name + ".", Dbg.NBLogType.COMMON_WARNING);
            return;
        }
        
        AnimationClip clip = state.clip;
        // Removing by clip removes every state that uses this clip, and only the alias is
        // re-added.
        animation.RemoveClip(clip);
        animation.AddClip(clip, p_alias);
        
        if (m_aliasList == null)
        {
            m_aliasList = new List<string>();
        }

        m_aliasList.Add(p_alias);
    }

    public bool IsRenamedClip(string p_name)
    {
        if (m_aliasList == null)
        {
            return false;
        }

        return m_aliasList.Contains(p_name);
    }

    public void RemoveAllClips()
    {
        // Clips are removed while the component's states are being enumerated.
        foreach (AnimationState state in animation)
        {
            animation.RemoveClip(state.clip);
        }
    }
    #endregion

    #region Update
    void Update()
    {
        if (!m_isPlaying || null == m_currentAnim)
        {
            return;
        }

        // This only applies while the speed is positive. Once the speed is set to 0 (as
        // PlaySequence does during the fade), it stays 0 instead of being restored to m_animSpeed.
        if (m_fixedUpdate && m_currentAnim.speed > 0)
        {
            if (Time.deltaTime > m_fixedUpdateTime)
            {
                // Under a fixed frame rate the speed is scaled down when a frame takes longer than
                // the target step, so each frame advances the clip by at most one target step.
                // Example: at 30 fps the target step is about 0.0333 s. A frame of 0.05 s at base
                // speed 1 gives 0.0333 / 0.05 × 1 ≈ 0.667, which advances about 0.0333 s of clip.
                m_currentAnim.speed = m_fixedUpdateTime / Time.deltaTime * m_animSpeed;
            }
            else
            {
                m_currentAnim.speed = m_animSpeed;
            }
        }
    }

    void LateUpdate()
    {
        if (!m_isPlaying)
        {
            return;
        }

        // Once-style clips are reported as ended at normalized time 1. Loop and PingPong never end
        // here. A null current animation also counts as ended.
        if (IsCurrentAnimEnd() == true)
        {
            m_isPlaying = false;
            // Fixed-frame-rate mode lasts only for the animation that enabled it.
            m_fixedUpdate = false;
            // Fires once per play, because m_isPlaying is cleared first and LateUpdate returns
            // early afterwards.
            SendMessageUpwards("OnAnimEnded", m_currentAnimName, SendMessageOptions.DontRequireReceiver);
        }
    }
    #endregion
}
