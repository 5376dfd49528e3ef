using UnityEngine;

public class BattleEndBackground : MonoBehaviour {
	[SerializeField] private UISprite[] m_childUiSprites;
	public BattleCompleteScreen m_screenRef;
	private Animation cachedAnim;		// The animation
	private bool showContent;		// Whether we should display the contents on screen
	private float delayShowContentTimer = 0.1f;

	public void Show () {
		cachedAnim["Anim_BattleCleared"].speed = 0.35f;
		cachedAnim.Play();	// Just in case it did not play automatically
	}

	private void Awake() {
		cachedAnim = animation;
	}

	// Use this for initialization
	private void Start () {

	}

	private void Update () {
		// Kinda iffy, the "showContent" is used to detected whether the animation has
		// played past a certain point
		if (cachedAnim["Anim_BattleCleared"].time > 0.5f && !showContent) {
			cachedAnim.Stop();
			showContent = true;
		}

		// The timer starts at 0.1 and counts down once after showContent is set.
		if( showContent && delayShowContentTimer > 0f ){
			delayShowContentTimer -= Time.deltaTime;
			if( delayShowContentTimer <= 0f ){
			}
		}

	}

	public void EnableChildSprites(bool p_enable){
		foreach(UISprite sprite in m_childUiSprites){
			sprite.enabled = p_enable;
		}
	}
}
