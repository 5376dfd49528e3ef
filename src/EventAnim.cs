/*
 * Moves the object along a named iTweenPath over two seconds using iTween. Anim_Spiral,
 * Anim_Spiral_Fast and Anim_Spiral_Slow take the path name from an inspector field and wait 3, 3
 * and 1.5 seconds before moving. The numbered variants start at once on a fixed path name. The
 * delayed classes call PlayEffect through Invoke by its string name, so renaming that method stops
 * the movement.
 */
using UnityEngine;

public class Anim_Spiral : MonoBehaviour
{
    public string m_pathName = string.Empty;
    
    void Start () 
	{
        Invoke("PlayEffect", 3.0f);
    }

    void PlayEffect()
    {
        // easeInExpo starts almost still and accelerates sharply, and m_pathName must match a path
        // defined in the scene.
        iTween.MoveTo(gameObject, iTween.Hash("path", iTweenPath.GetPath(m_pathName), "time", 2, "easetype", iTween.EaseType.easeInExpo));
    }
}

public class Anim_Spiral2 : MonoBehaviour
{
    void Start( ) 
	{
        iTween.MoveTo(gameObject, iTween.Hash("path", iTweenPath.GetPath("SPIRAL2"), "time", 2, "easetype", iTween.EaseType.easeInCubic));
    }
    
    void Update () 
	{
    }
}

public class Anim_Spiral3 : MonoBehaviour
{
    void Start() 
	{
        iTween.MoveTo(gameObject, iTween.Hash("path", iTweenPath.GetPath("SPIRAL3"), "time", 2, "easetype", iTween.EaseType.easeInCubic));
    }
    
    void Update() 
	{
    }
}

public class Anim_Spiral4 : MonoBehaviour
{
    void Start() 
	{
        iTween.MoveTo(gameObject, iTween.Hash("path", iTweenPath.GetPath("SPIRAL4"), "time", 2, "easetype", iTween.EaseType.easeInCubic));
    }
    
    void Update() 
	{
    }
}

public class Anim_Spiral5 : MonoBehaviour
{
    void Start() 
	{
        iTween.MoveTo(gameObject, iTween.Hash("path", iTweenPath.GetPath("SPIRAL5"), "time", 2, "easetype", iTween.EaseType.easeInCubic));
    }
    
    void Update() 
	{
    }
}

public class Anim_Spiral_Fast : MonoBehaviour
{
    public string m_pathName = string.Empty;
    
    void Start () 
	{
        Invoke("PlayEffect", 3.0f);
    }
    
    void PlayEffect()
    {
        iTween.MoveTo(gameObject, iTween.Hash("path", iTweenPath.GetPath(m_pathName), "time", 2, "easetype", iTween.EaseType.easeInExpo));
    }
}

public class Anim_Spiral_Slow : MonoBehaviour
{
    public string m_pathName = string.Empty;
    
    void Start () 
	{
        Invoke("PlayEffect", 1.5f);
    }
    
    void PlayEffect()
    {
        // Unlike the Fast variant, this one starts sooner and uses easeInCubic, a gentler
        // acceleration than easeInExpo.
        iTween.MoveTo(gameObject, iTween.Hash("path", iTweenPath.GetPath(m_pathName), "time", 2, "easetype", iTween.EaseType.easeInCubic));
    }
}
// End of EventAnim.cs
