/*
 * Fades out the hydra's three heads one after another during a cutscene. Start finds each head and
 * neck bone by name and gives each head a ModelFader and a disabled AnimatedUVs. Once the elapsed
 * time passes the next head's delay, Update calls DisableHead. DisableHead swaps in the wisp
 * material, starts the UV animation, spawns the spiral effect on the neck and starts the fade. The
 * fade's callback, OnFadeOutDone, stops that head's UV animation again.
 */
using UnityEngine;

public class CutsceneHydraFade : MonoBehaviour
{
	public GameObject fxSpiralPrefab;
	public Material wispMaterial;
	public Shader headFadeShader;

	/// <summary>
	/// Enum values index heads, necks and headRenderers: Left 0, Right 1, Middle 2, matching the
	/// order in which Start fills them.
	/// </summary>
	enum Head
	{
		Left,
		Right,
		Middle
	}

	float time = 0;
	/// <summary>
	/// Seconds from start at which each entry in fadeOrder begins to fade: the middle head at 0,
	/// the left at 1, the right at 2.
	/// </summary>
	float[] delay = new float[]{0, 1, 2};
	Head[] fadeOrder = new Head[]{Head.Middle, Head.Left, Head.Right};
	Transform[] heads = new Transform[3];
	Transform[] necks = new Transform[3];
	SkinnedMeshRenderer[] headRenderers = new SkinnedMeshRenderer[3];

	int index = 0;

	void Start()
	{
		heads[0] = transform.FindInHierarchy("Mob05_LHead");
		heads[1] = transform.FindInHierarchy("Mob05_RHead");
		heads[2] = transform.FindInHierarchy("Mob05_MHead");

		necks[0] = transform.FindInHierarchy("Mob05 Neck Left");
		necks[1] = transform.FindInHierarchy("Mob05 Neck Right");
		necks[2] = transform.FindInHierarchy("Mob05 Neck1");

		headRenderers[0] = heads[0].gameObject.GetComponent<SkinnedMeshRenderer>();
		headRenderers[1] = heads[1].gameObject.GetComponent<SkinnedMeshRenderer>();
		headRenderers[2] = heads[2].gameObject.GetComponent<SkinnedMeshRenderer>();

		heads[0].gameObject.AddComponent<ModelFader>();
		heads[1].gameObject.AddComponent<ModelFader>();
		heads[2].gameObject.AddComponent<ModelFader>();

		AnimatedUVs au = heads[0].gameObject.AddComponent<AnimatedUVs>();
		au.enabled = false;
		au = heads[1].gameObject.AddComponent<AnimatedUVs>();
		au.enabled = false;
		au = heads[2].gameObject.AddComponent<AnimatedUVs>();
		au.enabled = false;
	}

	public virtual void Update()
	{
		time += Time.deltaTime;

		// Only one head can start per frame, and time is not reset between heads, so each delay
		// counts from when the component began updating.
		if (time > delay[index])
		{
			DisableHead(fadeOrder[index]);
			index++;
			if (index >= fadeOrder.Length)
			{
				// After the last head the component disables itself and resets, so enabling it
				// again replays the whole sequence.
				enabled = false;
				time = 0;
				index = 0;
			}
		}
	}

	void DisableHead(Head p_head)
	{
		int headIndex = (int)p_head;

		ModelFader mf = heads[headIndex].gameObject.GetComponent<ModelFader>();
		mf.fadeShader = headFadeShader;

		// Swap material
		Renderer renderer = heads[headIndex].gameObject.renderer;
		renderer.material = wispMaterial;
		renderer.enabled = false;
		renderer.enabled = true;

		// Enable the AnimatedUVs to fire the wisp material.
		AnimatedUVs au = heads[headIndex].gameObject.GetComponent<AnimatedUVs>();
		au.enabled = true;

		// Play Spiral VFX on neck.
		GameObject fx = (GameObject)Instantiate( fxSpiralPrefab );
		fx.transform.parent = necks[headIndex];
		fx.transform.localPosition = new Vector3(-2.1f, 0.7f, 0.8f);
		fx.transform.localRotation = Quaternion.Euler(347, 278, 350);

		// Fade out.
		mf.Fade(1.0f, 0.0f, 2.5f, OnFadeOutDone);
	}

	/// <summary>
	/// Looks up AnimatedUVs on the renderer's own object, which is the head that DisableHead
	/// enabled it on.
	/// </summary>
	void OnFadeOutDone(Renderer p_renderer)
	{
		AnimatedUVs au = p_renderer.GetComponent<AnimatedUVs>();
		au.enabled = false;
	}
}
