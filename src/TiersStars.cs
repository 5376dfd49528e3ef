using UnityEngine;

/// <summary>
/// Helper for rendering item tier. Attach this script to the parent of all
/// star widgets. Star widgets should be ordered from left to right.
/// 
/// Reference on the tier system is in TierRange.cs
/// </summary>
public class TiersStars : MonoBehaviour {
    #region MEMBERS
    public UIAtlas m_atlas;
    public string m_enableSprite;
    public string m_disableSprite;
    /// <summary>
    /// Order matters: index i is the i-th star from the left, and tier counts fill from index 0.
    /// </summary>
    public UISprite[] m_stars;
    public Alignment m_alignment;
    /// <summary>
    /// With Center alignment, star i is placed at x = offset + i*gap.
    /// </summary>
    public float m_gap = 20.0f; // physical gap in pixels to use between UISprites
    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Initialize members. Set all widgets to empty.
    /// </summary>
    void Awake() {
        // Disabling the component here only stops Update-style callbacks; SetTier would still
        // touch a null m_stars.
        if(m_stars == null) {
            Dbg.LogError("m_stars is null. No stars given.", Dbg.NBLogType.COMMON_ERROR);
            enabled = false;
            return;
        }

        InitStars();
    }
    #endregion
    #region PRIVATE METHODS
    private void InitStars() {
        foreach(UISprite star in m_stars) {
            star.atlas = m_atlas;
            star.spriteName = m_disableSprite;
        }
    }

    /// <summary>
    /// Show/Hide stars.
    /// </summary>
    /// <param name="_enable">TRUE to show. FALSE to hide.</param>
    private void EnableStars(bool _enable) {
        // Do individually. If any sprites are not set properly, they will not be enabled. Only use this option if you are guaranteed to set all sprite widgets to display.
        for(int i = 0; i < m_stars.Length; ++i) {
            // Both the object and the widget are switched, since SetEmptyTier deactivates the
            // objects.
            m_stars[i].gameObject.SetActiveRecursively(_enable);
            m_stars[i].enabled = _enable;
        }
    }

    #endregion

    #region PUBLIC METHODS

    public void SetTier(int _tier, int _maxTier) {
        // Any invalid pair hides every star instead of drawing a partial row.
        if(
            _tier < 0
            || _maxTier < 0
            || _tier > _maxTier
            ||_tier > TierRange.TIER_MAX
            ||_maxTier > TierRange.TIER_MAX) {
            Dbg.LogError("TIERS_STARS : Hide tier. Wrong tier number given : " + _tier + " " + _maxTier, Dbg.NBLogType.COMMON_ERROR);
            EnableStars(false);
            return;
        }

        EnableStars(true);
        if(m_alignment == Alignment.Center) {
            // Centers the _maxTier visible stars around x = 0. For example, with maxTier 3 and gap
            // 20 the offset is -20, giving -20, 0 and 20.
            float offset = -(_maxTier-1)*m_gap*0.5f;
            for(int i=0; i<m_stars.Length; ++i) {
                Vector3 starPosition = m_stars[i].transform.localPosition;
                starPosition.x = offset + i*m_gap;
                m_stars[i].transform.localPosition = starPosition;
            }
        }

        // Stars below _tier use the lit sprite and the rest up to _maxTier use the grey one;
        // indexes past the array are skipped.
        for(int i = 0; i < _maxTier; ++i) {
            if(i < m_stars.Length) {
                m_stars[i].gameObject.SetActiveRecursively(true);
                m_stars[i].enabled = true;
                if(i < _tier) {
                    m_stars[i].spriteName = m_enableSprite;
                } else {
                    m_stars[i].spriteName = m_disableSprite;
                }
            }
        }

        // Use for when there's less stars than supported max-tier
        for(int i = _maxTier; i < m_stars.Length; ++i) {
            // Only the widget is disabled here; the GameObject stays active.
            m_stars[i].enabled = false;
        }
    }

    /// <summary>
    /// Display the tier of the given item. (Nothing if _item is null)
    /// </summary>
    public void SetTier(ItemDetails _item) {
        if(_item == null || _item == ItemManager.s_NULL_DATA) {
            SetEmptyTier();
            Dbg.LogWarn("TiersStars : Cannot display this item.", Dbg.NBLogType.COMMON_WARNING);
            return;
        }

        // A level 0 item shows no stars at all.
        if(_item.Level == 0) {
            SetEmptyTier();
            return;
        }
        
        int tier = _item.Tier;
        int maxTier = _item.equipment.maxTier;

        // For essences, hide the empty tiers
        if(_item.IsEssence) {
            // With maxTier equal to tier, no grey stars are drawn after the lit ones.
            maxTier = tier;
        }
        
        SetTier(tier, maxTier);
    }

    public void SetEmptyTier() {
        for(int i = 0; i < m_stars.Length; ++i) {
            m_stars[i].enabled = false;
            m_stars[i].gameObject.SetActiveRecursively( false );
        }
    }
    #endregion
    public enum Alignment { Left , Center, Right }
}
