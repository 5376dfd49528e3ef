/*
 * Shows a chest popup for a loot type, then hides itself and calls the supplied callback once its
 * animation stops playing. An invalid loot type or a missing sprite calls the callback at once and
 * shows nothing.
 */
using UnityEngine;

public class LootPopup : MonoBehaviour 
{
    public delegate void Callback();

    #region Editor Members
    public UISprite m_lootSprite;
    #endregion

    #region Instance Members
    private Callback m_animEndCallback;
    #endregion

    #region MonoBehaviour Implementation
    private void Awake()
    {
        // The popup needs an Animation component because Update polls it to know when to hide.
        if (null == animation)
        {
            Debug.LogError("Animation component is required.");
            return;
        }
        gameObject.SetActiveRecursively(false);
    }
    #endregion

    #region Instance Methods
    public void ShowLoot(ItemEnum.Chest p_lootType, Callback p_endCallback)
    {
        bool error = false;
        // NONE and Max are not chest types and have no sprite name.
        if (p_lootType == ItemEnum.Chest.NONE || p_lootType == ItemEnum.Chest.Max)
        {
            Debug.LogError("Invalid loot type");
            error = true;
        }
        else if (null == m_lootSprite)
        {
            Debug.LogWarning("Loot sprite has not yet specified.");
            error = true;
        }
        else
        {
            string[] textureLootString = new string[] {
                "Chest_Lv1", "Chest_Lv2", "Chest_Lv3", "Chest_Lv4", "Chest_Lv5"
            };

            // The enum value is used directly as an index into the five sprite names.
            m_lootSprite.spriteName = textureLootString[(int)p_lootType];
            m_animEndCallback = p_endCallback;
            gameObject.SetActiveRecursively(true);
        }

        // Calling back on failure lets the caller continue as if the popup had finished.
        if (error && p_endCallback != null)
        {
            p_endCallback();
        }
    }
    #endregion

    #region Unity Methods
    private void Update()
    {
        // Update runs only while the object is active, so the callback fires once per shown popup
        // before the object hides.
        if (!animation.isPlaying)
        {
            if (m_animEndCallback != null)
                m_animEndCallback();
            gameObject.SetActiveRecursively(false);
        }
    }
    #endregion

}
