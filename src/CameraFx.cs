using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// Base of the queued camera effects; the type flags decide which effects clash with each other.
/// </summary>
[RequireComponent(typeof(Camera))]
public abstract class CameraFx : MonoBehaviour
{

    /// <summary>
    /// Bit flags so one effect can cover several channels, such as position plus rotation.
    /// </summary>
    protected enum Type
    {
        None = 0,
        Rotation = 1 << 0,
        Position = 1 << 1,
        FOV = 1 << 2
    }

    /**	Checks whether it is finished or not in a specific timing.
	*/
    public abstract bool IsFinished();

    protected abstract void OnUpdate(float p_deltaTime);

    protected abstract void OnPlay();

    protected abstract void OnInterrupted();

    protected int m_type = (int)Type.None;

    private bool m_realTimeUpdate = true;
    public bool RealtimeUpdate
    {
        get { return m_realTimeUpdate; }
        set { m_realTimeUpdate = value; }
    }

    public float m_delay;
    public float Delay
    {
        get { return m_delay; }
        // Negative delays are clamped to zero, but the public field can still be set to any value.
        set { m_delay = Mathf.Max(value, 0f); }
    }

    private float m_delayTime;

    public bool m_playOnStart;

    public bool interuptable = true;    // to let be stopped.

    public delegate void Callback();
    public Callback beginCallback;
    public Callback endCallback;

    protected virtual void Awake()
    {
        if (m_playOnStart == false)
        {
            // Disabled so LateUpdate does not run until Play is called.
            enabled = this.enabled = false;
        }
    }

    private void Start()
    {
        if (m_playOnStart)  Play();
    }

    /// <summary>
    /// Shared by every camera and every effect type in the scene.
    /// </summary>
    private static List<CameraFx> m_playingEffects = new List<CameraFx>();

    /// <summary>
    /// Stops the playing effects of the same type, removes them from the playing list and starts after the delay.
    /// 
    /// 'BeginPlay()' is called from 'LateUpdate()' once the delay has run out.
    /// </summary>
    public void Play()
    {
        // Effects of the same type are stopped and removed; others stay tracked.
        for (int i = m_playingEffects.Count - 1; i >= 0 ; i--)
        {
            if ( m_playingEffects[ i ] != null && ( m_playingEffects[ i ].m_type == m_type ) ) 
            {
                m_playingEffects[ i ]._Stop();
                m_playingEffects.RemoveAt( i );
            }
        }

        enabled = this.enabled = true;
        // Delay zero still waits one LateUpdate, since BeginPlay runs only after the delay goes
        // below zero.
        m_delayTime = m_delay;
        Dbg.Log(gameObject + " is playing camera Effect '" + GetType().ToString() + "'." ,Dbg.NBLogType.COMMON_LOG);
    }

    /// <summary>
    /// Starts the effect unless an uninterruptable effect of an overlapping type is playing.
    /// </summary>
    private void BeginPlay()
    {
        bool isPlayable = true;
        var toStopEffects = new List<CameraFx>();

        // Check with the current playing camera effects list whether it is ok.
        foreach (var camFx in m_playingEffects)
        {
            // Clashes on any shared flag; an interpolator (position, rotation and FOV) clashes with
            // shake, tilt, zoom and recoil.
            if (camFx != null && (camFx.m_type & m_type) != 0)
            {
                if (camFx.interuptable)
                {
                    toStopEffects.Add(camFx);
                }
                else
                {
                    // A blocked effect is disabled and not listed.
                    isPlayable = false;
                    break;
                }
            }
        }

        // If it is not OK.
        if (!isPlayable)
        {
            Dbg.Log("'" + GetType().ToString() + "' cannot start." ,Dbg.NBLogType.COMMON_LOG);
            enabled = this.enabled = false;
            return;
        }

        // Ok.
        foreach (var camFx in toStopEffects)
        {
            // Stopped effects do not get their end callback.
            camFx._Stop();

            m_playingEffects.Remove(camFx);
        }

        m_playingEffects.Add(this);
        OnPlay();
        if (beginCallback != null) beginCallback();
    }

    public void Stop()
    {
        _Stop();
        RemoveFromPlayingList();
    }

    public static void StopPlayingEffects()
    {
        for (int i = 0; i < m_playingEffects.Count; i++)
        {
            if ( m_playingEffects[ i ] != null ) 
            {
                m_playingEffects[ i ]._Stop();
            }
        }
        m_playingEffects.Clear();
    }

    public void Pause( bool p_pause )
    {
        // Unlike PausePlayingEffects, this works on effects that are still waiting out their
        // delay.
        enabled = this.enabled = !p_pause;
    }

    public static void PausePlayingEffects( bool p_pause )
    {
        for (int i = m_playingEffects.Count - 1; i >= 0 ; i--) 
        {
            if ( m_playingEffects[ i ] == null ) 
            {
                m_playingEffects.RemoveAt( i ) ;
            }
            else
            {
                m_playingEffects[i].enabled = !p_pause;
            }			
        }
    }

    void LateUpdate()
    {
        float deltaTime = Time.deltaTime;
        // A time scale of zero freezes every effect, even in real-time mode.
        if (Time.timeScale.Equals(0f))
        {
            return;
        }

        if (m_realTimeUpdate)
        {
            // Undoes the time scale: deltaTime 0.01 at scale 0.5 becomes 0.02 real seconds.
            deltaTime /= Time.timeScale;
        }

        // m_delayTime stays negative after starting, so BeginPlay runs only once for each Play.
        if (m_delayTime >= 0)
        {
            m_delayTime -= deltaTime;
            if (m_delayTime < 0)
            {
                BeginPlay();
                if (!enabled) return;
            }
            else return;
        }

        OnUpdate(deltaTime);
        if (IsFinished())
        {
            enabled = this.enabled = false;
            RemoveFromPlayingList();
            if (endCallback != null) endCallback();
        }
    }

    /// <summary>
    /// End FX without calling Callback function.
    /// </summary>
    private void _Stop()
    {
        Dbg.Log(GetType() + ":_Stop" ,Dbg.NBLogType.COMMON_LOG);
        // OnInterrupted restores the camera only if the effect is unfinished.
        if (!IsFinished())
        {
            Dbg.Log(GetType() + ":OnInterrupted" ,Dbg.NBLogType.COMMON_LOG);
            OnInterrupted();
        }
        enabled = this.enabled = false;
    }

    private void RemoveFromPlayingList()
    {
        for (int i = 0; i < m_playingEffects.Count; i++)
        {
            if (m_playingEffects[i] == this)
            {
                m_playingEffects.RemoveAt(i);
                break;
            }
        }
    }

}
