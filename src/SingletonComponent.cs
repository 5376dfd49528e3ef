/*
 * Gives scene-wide access to one MonoBehaviour of type T by searching the scene on first access
 * and caching the result.
 */
using UnityEngine;

public class SingletonComponent<T> : MonoBehaviour where T: SingletonComponent<T> {
	
	static T m_instance;
	
	public static T Instance {
		get {
			if (m_instance == null) {
				// A failed search is not cached, so every access while none exists searches again
				// and logs an error.
				m_instance = FindObjectOfType(typeof(T)) as T;
			
				if(m_instance != null) {
					Dbg.Log(m_instance.GetType() + " Instance Found", Dbg.NBLogType.COMMON_LOG);
				} else {
					Dbg.LogError("No instance of " + typeof(T) + " found !!!", Dbg.NBLogType.COMMON_ERROR);
				}
			} 
			
			return m_instance;
		}
	}
	
	/// <summary>
	/// Clearing the cache makes the next access search for a new instance; subclasses that override
	/// this must call the base method.
	/// </summary>
	protected virtual void OnDestroy () 
	{
		Debug.Log("********* SingletonComponent("+name+") was destroyed **********");
        m_instance = null;
	}
	
	public void OnApplicationQuit() 
	{
		m_instance = null;
	}
}
