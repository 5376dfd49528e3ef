/*
 * Picks one of two egg models and sets its texture frame from an element name and a rarity,
 * matched case-insensitively.
 */
using UnityEngine;

public class NewEggRevealItemController : MonoBehaviour {
	[SerializeField] private NewEggRevealItem m_normalEgg;
	[SerializeField] private NewEggRevealItem m_rareEgg;

	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {}

	public void EnableRareEgg(bool p_enable)
	{
		m_normalEgg.gameObject.SetActiveRecursively(!p_enable);
		m_rareEgg.gameObject.SetActiveRecursively(p_enable);
	}
	
	public void EnableEggs(bool p_enable)
	{
		m_normalEgg.gameObject.SetActiveRecursively(p_enable);
		m_rareEgg.gameObject.SetActiveRecursively(p_enable);
	}

	public void SetEggTexture(string p_element, string p_rarity)
	{
		// Each element owns three consecutive atlas frames: metal 0, water/ice 3, fire 6,
		// nature/earth 9, lightning 12. Rarity adds 0, 1 or 2, and unknown elements fall back to
		// 6. Example: ice super rare gives frame 5, which NewEggRevealItem maps to column 1, row
		// 1.
		int textureIndex = 0;
		switch(p_element.ToLower())
		{
		case "metal":
			textureIndex = 0;
			break;
		case "water":
		case "ice":
			textureIndex = 3;
			break;
		case "lightning":
			textureIndex = 12;
			break;
		case "nature":
		case "earth":
			textureIndex = 9;
			break;
		case "fire":
		default:
			textureIndex = 6;
			break;

		}
		// Rare and super rare texture the rare egg and hide the normal one, but this does not
		// activate the rare egg. Any other rarity textures the normal egg and hides the rare one.
		switch(p_rarity.ToLower())
		{
		case "rare":
			textureIndex += 1;
			m_rareEgg.SetEggFracTextureBasedOnElement(textureIndex);
			m_normalEgg.gameObject.SetActiveRecursively(false);
			break;
		case "super rare":
			textureIndex += 2;
			m_rareEgg.SetEggFracTextureBasedOnElement(textureIndex);
			m_normalEgg.gameObject.SetActiveRecursively(false);
			break;
		case "normal":
		default:
			m_normalEgg.SetEggFracTextureBasedOnElement(textureIndex);
			m_rareEgg.gameObject.SetActiveRecursively(false);
			break;
		}
	}
}
