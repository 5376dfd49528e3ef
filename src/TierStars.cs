using UnityEngine;

/// <summary>
/// Shows the first _tier star sprites and hides the rest. The value is clamped to the array length.
/// </summary>
public class TierStars : MonoBehaviour
{
    // there could be more stars but 5 was chosen as default to handle most cases
    public UISprite[] stars = new UISprite[5];
    
    // externally set this for selection
    public int _tier = 0;
    public int tier
    {
        get { return _tier; }
        set
        { 
            _tier = value;
            
            Refresh();
        }
    }

    private bool _init = false;
    

    void OnEnable()
    {
        Init();
    }
    
    void OnDisable()
    {
        Reset();
    }
    
	// Use this for initialization
	void Awake ()
    {       
	}
    
    void Start()
    {
        
    }

    void Reset()
    {
        _init = false;
    }

    // initialize only once (every time OnEnable gets called)
    void Init()
    {
        // Skips until it is reset on disable or through Refresh.
        if(_init) return;
        
        // first disable all stars
        foreach (UISprite star in stars)
        {
            // Every slot must be assigned. A null entry would throw here.
            star.enabled = false;
        }
        
        // now light up our rating values
        int rating = Mathf.Clamp(_tier, 0, stars.Length);
        
        for (int i=0; i < rating; ++i)
        {
            stars[i].enabled = true;
        }
        
        _init = true;
    }

    public void Refresh()
    {
        Reset();
        Init();
    }
	
	// Update is called once per frame
	void Update ()
    {
	}
}
