/*
 * Scrolls one texture of a renderer's material each LateUpdate by adding uvAnimationRate times the
 * frame time to a running offset.
 */
using UnityEngine;

public class AnimatedUVs : MonoBehaviour
{
	public int materialIndex;

	public Vector2 uvAnimationRate = new Vector2(1f, 0f);

	public string textureName = "_MainTex";

	public Vector2 uvOffset = Vector2.zero;

	private Material material;

	public AnimatedUVs()
	{
	}

	private void LateUpdate()
	{
		// The offset grows even while the renderer is hidden. For example, a rate of (1,0) over 2
		// seconds gives (2,0).
		this.uvOffset += this.uvAnimationRate * Time.deltaTime;
		if (this.renderer.enabled)
		{
			// The material at materialIndex is looked up once and then cached.
			if (this.material == null && this.renderer != null && this.materialIndex < this.renderer.materials.Length)
			{
				this.material = this.renderer.materials[this.materialIndex];
			}
			this.material.SetTextureOffset(this.textureName, this.uvOffset);
		}
	}
}
