/*
 * Extension helpers for Unity's legacy Animation component. Two lookups collect the names of clip
 * states that match a key without regard to case, log the matches, and return null when nothing
 * matches. A coroutine plays a clip either normally or by stepping it by hand with real time, so
 * the clip keeps moving when Time.timeScale is zero. The coroutine only runs when passed to
 * StartCoroutine, and its optional callback fires only on the hand-stepped path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class AnimationExtension
{
    /// <summary>
    /// Matches the key as a substring, ignoring case; the returned names keep their original
    /// casing. Example: key "Idle" matches "Idle_01" and "long_idle". When nothing matches it
    /// returns null rather than an empty list, so callers must check for null.
    /// </summary>
    public static List<string> FindAnimation(this Animation p_anim, string p_name)
    {
        List<string> list = new List<string>();
        string name = p_name.ToLower();

        string animListString = "Animation Found Containing (" + p_name + ") :\n";
        foreach (AnimationState animState in p_anim)
        {
            string animName = animState.name.ToLower();
            if (animName.Contains(name))
            {
                list.Add(animState.name);
                animListString += animState.name + "\n";
            }
        }

        if (list.Count < 1)
        {
            Dbg.LogError("No Animation found with key : " + p_name, Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
		Dbg.Log(animListString, Dbg.NBLogType.COMMON_LOG);
        return list;
    }

    /// <summary>
    /// Applies two checks. The lowercased name must start with the prefix, and the part before its
    /// first underscore must contain the prefix. The second check only rejects prefixes that
    /// contain an underscore. Example: "hit" keeps "hit_front", but "hit_f" rejects "hit_front"
    /// because the first part, "hit", does not contain "hit_f".
    /// </summary>
    public static List<string> FindAnimationWithPrefix(this Animation p_anim, string p_prefix)
    {
        List<string> list = new List<string>();
        string prefix = p_prefix.ToLower();

        string animListString = "Animation Found Starting with (" + p_prefix + ") :\n";
        foreach (AnimationState animState in p_anim)
        {
            string animName = animState.name.ToLower();
            if (animName.StartsWith(prefix))
            {
                string[] brokenString = animName.Split('_');
                if (brokenString[0].Contains(prefix))
                {
                    list.Add(animState.name);
                    animListString += animState.name + "\n";
                }
            }
        }

        if (list.Count < 1)
        {
            Dbg.LogError("No Animation found with key : " + p_prefix, Dbg.NBLogType.COMMON_ERROR);
            return null;
        }
		Dbg.Log(animListString, Dbg.NBLogType.COMMON_LOG);
        return list;
    }

    public static IEnumerator Play(this Animation p_animation, string p_clipName, bool p_ignoreTimeScale, Action p_onComplete = null)
    {
        if (p_ignoreTimeScale)
        {
            // The indexer gives null for an unknown clip name; the coroutine then ends without
            // playing anything or calling the callback.
            var currState = p_animation[p_clipName];
            if (currState == null)
                yield break;

            float progressTime = 0F;
            float lastTime = 0F;
            float currTime = 0F;
            float deltaTime = 0F;

            p_animation.Play(p_clipName);

            lastTime = Time.realtimeSinceStartup;
            // The component truth check ends the loop if the Animation is destroyed during
            // playback. The loop also ends once Stop below makes isPlaying false.
            while (p_animation && p_animation.isPlaying)
            {
                currTime = Time.realtimeSinceStartup;
                // Uses a real-time delta that ignores Time.timeScale, so the clip advances while
                // the game is paused.
                deltaTime = currTime - lastTime;
                lastTime = currTime;
                progressTime += deltaTime;

                // A zero-length clip jumps straight to its end, which avoids dividing by zero
                // below.
                if (currState.length == 0f)
                {
                    currState.normalizedTime = 1.0f;
                }
                else
                {
                    // Example: a clip of length 2 with progress 0.5 gives normalizedTime 0.25.
                    currState.normalizedTime = progressTime / currState.length;
                }
                // Sample applies the pose for the time just set in this frame.
                p_animation.Sample();

                // A clip that is not looping is stopped once progress reaches its length, which
                // ends the loop at its next check. A looping clip restarts progress at zero and
                // plays until something else stops it.
                if (progressTime >= currState.length)
                {
                    if (currState.wrapMode != WrapMode.Loop)
                    {
                        p_animation.Stop();
                    }
                    else
                    {
                        progressTime = 0f;
                    }
                }

                yield return null;
            }

            // Waits one more frame before the callback runs.
            yield return null;

            if (null != p_onComplete)
            {
                p_onComplete();
            }
        }
        else
        {
            // The normal path returns at once, without waiting and without invoking p_onComplete.
            p_animation.Play(p_clipName);
        }
    }
}
