/*
 * A selectable gacha result tile. Assigning itemDetails copies its background atlas, background
 * sprite name and element sprite into the two sprites. Start hides both sprites until PlayEffects
 * runs the reveal coroutine. A click forwards this GameObject to eventTarget through SendMessage.
 */
using UnityEngine;
using System.Collections;

public class GachaItem : MonoBehaviour {
	private ItemDetails _itemDetails;
	
	public GameObject eventTarget;
	
	public UISprite sprite;
	public UISprite frame;

	public ChangeNGUIAlpha[] alphaEffects = new ChangeNGUIAlpha[2];

	public ItemDetails itemDetails {
		get {
			return _itemDetails;
		}
		set {
			_itemDetails = value;
			sprite.atlas = _itemDetails.BGAtlas;
			sprite.spriteName = _itemDetails.BGSpriteName;
			frame.spriteName = _itemDetails.ElementSprite;
		}
	}

	void Start() {
		sprite.enabled = false;
		frame.enabled = false;
	}

	void OnClicked() {
		eventTarget.SendMessage("OnGachaItemSelected", this.gameObject, SendMessageOptions.DontRequireReceiver);
	}

	public void PlayEffects() {
		StartCoroutine(DoPlayEffects());
	}
	
	public System.Collections.IEnumerator DoPlayEffects() {
		animation.Play();
		ParticleSystem[] particles = this.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem p in particles) {
			p.Play();
		}
		foreach(ChangeNGUIAlpha a in alphaEffects) {
			a.enabled = true;
		}
		// The coroutine waits one frame after starting the animation, particles and alpha fades,
		// and only then snaps the tile to the local origin and shows the sprites.
		yield return null;
		transform.localPosition = Vector3.zero;
		sprite.enabled = true;
		frame.enabled = true;
	}
}
