/*
 * Shows progress through alpha cutoff. Update writes Progress into "_Cutoff" on a per-object copy
 * of the foreground sprite's material, which uses the "Unlit/Transparent Cutout" shader.
 */
using UnityEngine;

public class UIAlphaCutoffProgressBar : MonoBehaviour
{
    public UISprite m_foregroundSprite;


    private float m_progress = 1;
    public float Progress
    {
        set
        {
            // Clamped to 0..1: for example, 1.3 stores 1 and -0.2 stores 0.
            m_progress = Mathf.Max(value, 0);
            m_progress = Mathf.Min(m_progress, 1);
        }
        get
        {
            return m_progress;
        }
    }
    // Use this for initialization
    void Start ()
    {
        if (m_foregroundSprite == null)
        {
            Debug.LogError( gameObject + " foreground sprite cannot be omitted.");
            this.enabled = false;
            return;
        }

        // The material is copied first so the shader swap and cutoff value do not reach other
        // sprites sharing the original material.
        m_foregroundSprite.material = new Material(m_foregroundSprite.material);
        m_foregroundSprite.material.shader = Shader.Find("Unlit/Transparent Cutout");
    }
    
    // Update is called once per frame
    void Update ()
    {
        m_foregroundSprite.material.SetFloat("_Cutoff", m_progress);
    }
}
