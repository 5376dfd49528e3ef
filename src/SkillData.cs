/*
 * Tracks whether a skill can be used and reports changes through onUsableCallback. Disabling goes
 * through ShareData's Lock with a caller key. Enabling sets the flag only when the lock is free or
 * is held by that same key.
 */
using UnityEngine;
using System;

[System.Serializable]
public class SkillData : ShareData
{
  private bool m_skillUsable = false;
  
  // ============================================================================
	// Properties
	public bool isSkillUsable
	{
		get
		{
      return m_skillUsable;
		}
		private set
		{
      // The callback fires only on an actual change, so repeated enables or repeated disables stay
      // silent.
      var oldValue = m_skillUsable;
      m_skillUsable = value;
      if (oldValue != value && null != onUsableCallback)
        onUsableCallback(value);
		}
	}
  
  public Action<bool> onUsableCallback { get; set; }
  
  // ============================================================================
	// Methods
	public void EnableSkill(object p_key)                                                          {
		// While a different key holds the lock, the skill stays unusable; Unlock is called with
		// the given key in either case.
		if (!mutex.locked || mutex.holdingKey == p_key)
      isSkillUsable = true;
		Unlock(p_key);
  }
  
  public void DisableSkill(object p_key)                                                         {
		Lock(p_key, OnReceiveLockDisable);
  }
  
  protected virtual void OnReceiveLockDisable(ShareData p_this)                                        {
    isSkillUsable = false;
  }
}
