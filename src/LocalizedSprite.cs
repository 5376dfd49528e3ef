/*
 * Picks a per-language atlas for a UISprite: a static table maps each of the first five supported
 * language codes to a slot in m_atlases. At Start the saved language's atlas is set as the
 * replacement of the sprite's atlas.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UISprite))]
public class LocalizedSprite : MonoBehaviour
{
    [SerializeField]
    private UIAtlas[] m_atlases;

    private UISprite m_sprite;

    private static readonly Dictionary<string, int> s_keyIndexes;

    /// <summary>
    /// Needs at least five supported languages, and Dictionary.Add throws if two of them are the
    /// same code.
    /// </summary>
    static LocalizedSprite()
    {
        Dictionary<string, int> keyIndexes = new Dictionary<string, int>();

        keyIndexes.Add(NBLocalization.s_supportedLanguage[0], 0);
        keyIndexes.Add(NBLocalization.s_supportedLanguage[1], 1);
        keyIndexes.Add(NBLocalization.s_supportedLanguage[2], 2);
        keyIndexes.Add(NBLocalization.s_supportedLanguage[3], 3);
        keyIndexes.Add(NBLocalization.s_supportedLanguage[4], 4);

        s_keyIndexes = keyIndexes;
    }

    public UIAtlas this[string p_lang]
    {
        get
        {
            if(string.IsNullOrEmpty(p_lang)) return null;

            if(m_atlases == null)
            {
                // Created lazily and sized to the supported-language count, so indexing works even
                // when no atlases were assigned in the inspector.
                m_atlases = new UIAtlas[NBLocalization.s_supportedLanguage.Length];
            }

            // Unknown language codes leave index at 0, so they use the first slot.
            int index = 0;
            s_keyIndexes.TryGetValue(p_lang, out index);
            return m_atlases[index];
        }
        set
        {
            if(string.IsNullOrEmpty(p_lang)) return;

            if(m_atlases == null)
            {
                m_atlases = new UIAtlas[NBLocalization.s_supportedLanguage.Length];
            }

            int index = 0;
            s_keyIndexes.TryGetValue(p_lang, out index);
            m_atlases[index] = value;
        }
    }

    void Awake()
    {
        m_sprite = gameObject.GetComponent<UISprite>();
    }

    void Start()
    {
        if (SingletonComponent<SaveData>.Instance != null)
        {
            // Awake runs before Start, so m_sprite is set; the replacement is applied only once,
            // at Start.
            m_sprite.atlas.replacement = this[SingletonComponent<SaveData>.Instance.GameData.Language];
        }
    }
}
