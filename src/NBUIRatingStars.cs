using UnityEngine;

/// <summary>
/// Greys every star, then whitens the first ratingValue of them. Values are clamped to the star
/// count.
/// </summary>
public class NBUIRatingStars : MonoBehaviour
{
    // there could be more stars but 5 was chosen as default to handle most cases
    public UISprite[] stars = new UISprite[5];
    
    // externally set this for selection
    public int _ratingValue = 0;
    public int ratingValue
    {
        get { return _ratingValue; }
        set
        { 
            _ratingValue = value;
            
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
        //get all the stars in the gameobject
        UISprite [] sprites = this.GetComponentsInChildren<UISprite>();
        // Takes every child UISprite as a star, in hierarchy order. Any UISprite child therefore
        // counts, and the array is resized to match.
        if (sprites != null && sprites.Length > 0)
        {
            // see if we have more stars than default five
            if (stars.Length != sprites.Length)
            {
                // add stars to our own list
                stars = new UISprite[sprites.Length];
            }
            
            // in case the stars take less spaces
            for (int i=0; i<sprites.Length; ++i)
            {
                stars[i] = sprites[i];
            }
        }
	}
    
    void Start()
    {
        Init();
    }

    void Reset()
    {
        _init = false;
    }

    // initialize only once (every time OnEnable gets called)
    void Init()
    {
        // Skips repainting until Reset runs, which happens on disable or through Refresh.
        if(_init) return;
        
        // first reset all colors
        foreach(UISprite star in stars)
        {
            star.color = Color.grey;
        }
        
        // now light up our rating values
        int rating = Mathf.Clamp(_ratingValue, 0, stars.Length);
        for (int i=0; i < rating; ++i)
        {
            stars[i].color = Color.white;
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
