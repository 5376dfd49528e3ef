/*
 * Fades a renderer's materials by moving one colour property's alpha toward a target at a fixed
 * rate per second. Fade swaps every material to fadeShader, refreshes _AmbientColor, sets the
 * start alpha and enables the component. Update steps the alpha and writes it to all materials. On
 * reaching the target it disables itself and calls the end callback. Awake leaves it off and uses
 * _Color.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class ModelFader : MonoBehaviour
{
	public delegate void FadeCallback(Renderer p_renderer);

	public Shader fadeShader;

	/// <summary>
	/// Target alpha; the fade stops exactly on this value.
	/// </summary>
	private float m_fadeTo;

	private ModelFader.FadeCallback m_endCallback;

	private float m_fadeSpeed = 0.5f;

	/// <summary>
	/// Direction fixed when Fade starts: true when the target is at or above the start alpha.
	/// </summary>
	private bool m_incremental = true;

	public ModelFader()
	{
	}

	public float currentAlpha
	{
		get
		{
			float result = 0f;
			if (this.renderer != null)
			{
				// Reads the first material's main colour, not colorPropertyName.
				result = this.renderer.material.color.a;
			}
			return result;
		}
	}

	public string colorPropertyName
	{
		get;
		set;
	}

	private void Awake()
	{
		base.enabled = false;
		this.colorPropertyName = "_Color";
	}

	public void FadeFromCurrentAlpha(float p_to, float p_speed = 0.5f, ModelFader.FadeCallback p_endCallback = null)
	{
		// With no renderer, the start is taken as fully opaque.
		float p_from = 1f;
		if (this.renderer != null)
		{
			p_from = this.renderer.material.color.a;
		}
		this.Fade(p_from, p_to, p_speed, p_endCallback);
	}

	public void Fade(float p_from, float p_to, float p_speed, ModelFader.FadeCallback p_endCallback = null)
	{
		Material[] materials = this.renderer.materials;
		for (int i = 0; i < materials.Length; i++)
		{
			Material material = materials[i];
			material.shader = this.fadeShader;
			if (SingletonComponent<LevelSetting>.Instance != null && material.HasProperty("_AmbientColor"))
			{
				material.SetColor("_AmbientColor", SingletonComponent<LevelSetting>.Instance.ambientLight);
			}
			if (material.shader != null)
			{
				Color color = material.GetColor(this.colorPropertyName);
				color.a = p_from;
				material.SetColor(this.colorPropertyName, color);
				this.m_fadeTo = p_to;
				this.m_fadeSpeed = p_speed;
				// These fields are shared by all materials, so the last material's assignment is
				// the one kept.
				this.m_incremental = (p_to >= p_from);
			}
		}
		base.enabled = true;
		this.m_endCallback = p_endCallback;
	}

	public bool IsFading()
	{
		return this.renderer != null && this.renderer.material.GetColor(this.colorPropertyName).a != this.m_fadeTo;
	}

	private void Update()
	{
		if (this.renderer == null)
		{
			base.enabled = false;
			return;
		}
		for (int i = 0; i < this.renderer.materials.Length; i++)
		{
			// Puts fadeShader back each frame if a material's shader was changed during the fade.
			if (this.renderer.materials[i].shader != this.fadeShader)
			{
				this.renderer.materials[i].shader = this.fadeShader;
			}
		}
		float alphaStep = this.m_fadeSpeed * Time.deltaTime;
		// Only the first material's colour drives the step, and every material then gets that same
		// colour, including its RGB.
		Color color = this.renderer.material.GetColor(this.colorPropertyName);
		if (this.m_incremental)
		{
			// For example, speed 0.5 at 60 fps adds about 0.0083 per frame, so a fade from 0 to 1
			// takes about 2 seconds.
			color.a += alphaStep;
			if (color.a >= this.m_fadeTo)
			{
				// Clamping to the exact target makes IsFading false afterwards, since it compares
				// for equality.
				color.a = this.m_fadeTo;
				base.enabled = false;
			}
		}
		else
		{
			color.a -= alphaStep;
			if (color.a <= this.m_fadeTo)
			{
				color.a = this.m_fadeTo;
				base.enabled = false;
			}
		}
		Material[] materials = this.renderer.materials;
		for (int j = 0; j < materials.Length; j++)
		{
			Material material = materials[j];
			material.SetColor(this.colorPropertyName, color);
		}
		// The callback runs in the frame the target is reached, after the final colour is written.
		if (!base.enabled && this.m_endCallback != null)
		{
			this.m_endCallback(this.renderer);
		}
	}
}
