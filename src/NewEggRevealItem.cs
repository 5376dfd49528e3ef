using UnityEngine;

public class NewEggRevealItem : MonoBehaviour {
	public SkinnedMeshRenderer[] m_childRenderers;

	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {}

	/// <summary>
	/// The texture is a 4x4 atlas. The index runs left to right, then top to bottom, and gives the
	/// UV offset of that tile; for example, index 6 gives offset (0.5, 0.5).
	/// </summary>
	public void SetEggFracTextureBasedOnElement(int p_index)
	{
		// Texture offset, top left corner of each frag UV
		float textureOffsetX = (p_index % 4) * 0.25f;
		float textureOffsetY = 0.75f - Mathf.Floor(p_index/4f) * 0.25f;

		// Apply the uv for each eggshell
		foreach (SkinnedMeshRenderer smRenderer in m_childRenderers)
		{
			smRenderer.material.SetTextureOffset("_MainTex", new Vector2(textureOffsetX, textureOffsetY));
		}
	}
}
