/*
 * Fades the model in over m_fadeTime seconds through ModelFader each time the object is enabled,
 * then puts back the shader that each material had at Awake once the fade-in ends.
 */
using UnityEngine;

[RequireComponent(typeof(ModelFader))]
public class AutoFadeOnEnabled : MonoBehaviour {
	ModelFader m_fader;
	public float m_fadeTime   = 2.0f;
	Shader[] m_defaultShaders;
    
	void Awake() {
        m_fader           = gameObject.GetComponent<ModelFader>();
        
        m_defaultShaders  = new Shader[renderer.materials.Length];
        for (int i = 0; i < m_defaultShaders.Length; ++i) {
            m_defaultShaders[i] = renderer.materials[i].shader;
        }
	}
    
	void OnEnable() {
		// set notice to be fade-in
		m_fader.Fade(0.0f, 1.0f, m_fadeTime, OnFadeInEnd);
	}

    /// <summary>
    /// Restores shaders by material slot, so the material count must match the one recorded in
    /// Awake.
    /// </summary>
    void OnFadeInEnd(Renderer p_renderer) {
        for (int i = 0; i < m_defaultShaders.Length; ++i) {
            renderer.materials[i].shader = m_defaultShaders[i];
        }
    } 
}
