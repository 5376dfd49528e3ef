/*
 * Gives one shared instance of a plain class T. It is created lazily on first access by calling
 * T's parameterless non-public constructor through reflection.
 */
using System;
using System.Reflection;

public class Singleton<T> where T: class {
	
	static T m_instance = null;
	
	protected Singleton () {	
	}
	
	public static T Instance {
		get {
			if (m_instance == null) {
                ConstructorInfo nonPublicConstructorInfo = null;
                // Only non-public parameterless constructors are searched. If none is found, an
                // error is logged and null is returned, and creation is tried again on the next
                // access.
                nonPublicConstructorInfo = typeof(T).GetConstructor(
                    BindingFlags.NonPublic | BindingFlags.Instance,
                    null, new Type[0], null);

                if(nonPublicConstructorInfo != null) {
                    Dbg.LogWarn("Call private constructor of : " + typeof(T), Dbg.NBLogType.COMMON_WARNING);
                    m_instance = (T)nonPublicConstructorInfo.Invoke(null);
                } else {
                    Dbg.LogError("Cannot find non public constructor!", Dbg.NBLogType.COMMON_ERROR);
                }
			} 
			return m_instance;
		}
	}
}
