/*
 * Displays one dungeon event as a grid cell: its name, a "new" marker, a boss or element icon, a
 * lock overlay and a countdown. Setting data first resets the name and marker, then picks the icon
 * sprite from the boss id, and finally applies the lock look through SetSpriteState. SetLock
 * stores the lock flag and re-applies that same look. The hidden property turns child widgets on
 * or off without overriding the lock and marker state. A click is forwarded to m_eventTarget only
 * while the cell is unlocked.
 */
using UnityEngine;
using System;

public class EventCell : NBUIGridCell<DungeonEventStruct> {
    public UILabel m_labelDungeonName;
    public UISprite m_spriteTextNew;
    public UISprite m_spriteAreaFrame;
    public UnityEngine.Component m_eventTarget;
    public UIAtlas[] m_elementAtlases;
    public UIFilledSprite m_spriteElement;
    public UISprite m_spriteLock;
    public UILabel m_countDownLabel;
    public UILabel m_countDownTextLabel;
    bool m_isLocked = false;
    bool m_hidden = false;
    UIWidget[] m_children;
    public bool hidden {
        get { return m_hidden; }
        set {
            m_hidden = value;
            // The child widgets are collected on first use and cached, so widgets added later are
            // not affected by hidden.
            if (m_children == null)
                m_children = GetComponentsInChildren<UIWidget>();
            foreach (UIWidget c in m_children) {
                // The new marker is skipped only when the event is both cleared and visited; in
                // every other data state it follows hidden like the other widgets.
                if (c == m_spriteTextNew && m_data.cleared && m_data.visited)
                    continue;
                // An unlocked cell keeps its lock sprite off even when the cell is shown.
                if (c == m_spriteLock && !m_isLocked)
                    continue;
                // A locked cell keeps its new marker as SetSpriteState set it, which is disabled.
                if (c == m_spriteTextNew && m_isLocked)
                    continue;
                c.enabled = !m_hidden;
            }
        }
    }

    public override DungeonEventStruct data {
        set {
            m_data = value;
            Reset();
            m_labelDungeonName.text = m_data.name;
            m_spriteTextNew.enabled = !m_data.cleared && !m_data.visited;
            // This fill amount is used by both of the non-monster branches below.
            float offset = 0.931f;
            // The sprite name is built from the element and the id. For example, element Earth
            // becomes "earth" and then "nature", and an id of "TUTORIAL_X" gives
            // "Dungeon_nature_X". This branch leaves the fill amount and the scale as they were.
            if (data.boss_id.Contains("TUTORIAL_MONSTER_")) {
                string element = data.element.ToString ().ToLower ();
				if (element == "earth")
					element = "nature";
				string boss = data.id.Replace ("TUTORIAL_", string.Empty);
                SetElementIcon ("Dungeon_" + element + "_" + boss);
            } else if (data.boss_id.Contains("TUTORIAL_LAND_DRAGON_1")) {
				SetElementIcon("Lightning_landdragon_boss");
				m_spriteElement.fillAmount = offset;
				m_spriteElement.MakePixelPerfect ();
            } else {
                SetElementIcon (SingletonComponent<DungeonManager>.Instance.GetBossIconByBossId(data.boss_id));
                m_spriteElement.fillAmount = offset;
				m_spriteElement.MakePixelPerfect ();
                // This fixed scale replaces the size that MakePixelPerfect just set.
                m_spriteElement.transform.localScale = new Vector3 (270, 250, 0);
            }

            SetSpriteState();
        }
    }

    /// <summary>
    /// Atlases are searched in array order and the first one containing the sprite wins. If no
    /// atlas contains it, the previous atlas and sprite stay in place.
    /// </summary>
    void SetElementIcon(string p_spriteName) {
        foreach (UIAtlas atlas in m_elementAtlases) {
            if (atlas.Contains(p_spriteName)) {
                m_spriteElement.atlas = atlas;
                m_spriteElement.spriteName = p_spriteName;
                break;
            }
        }
    }

	/// <summary>
	/// Returns true while the formatted time left is non-empty. When the formatter returns an empty
	/// string, the labels are hidden and false is returned, and EventSelectPanel uses that result
	/// to decide whether to reschedule its refresh.
	/// </summary>
	public bool RefreshCountDownTimer ()
	{
		if (m_data == null || null == m_countDownLabel)
			return false;

		long endTime = m_data.endTime;
		long unixTime = TimeUtil.GetUnixEpochTime ();
		long countDownTime = endTime - unixTime;

		string dhm = NBGeneric.ConvertTimeToDDHHMM (countDownTime);
		m_countDownLabel.text = dhm;
		
		if (string.IsNullOrEmpty (dhm)) {
			ShowCountDownTimer (false);
			return false;
		}

		return true;
	}

	public void ShowCountDownTimer (bool p_show)
	{
		if (null != m_countDownLabel) {
			m_countDownLabel.gameObject.SetActiveRecursively (p_show);
		}

		if (null != m_countDownTextLabel) {
			m_countDownTextLabel.gameObject.SetActiveRecursively (p_show);
		}
	}

    /// <summary>
    /// Puts a localized placeholder name in place and hides the marker before new data is applied.
    /// </summary>
    void Reset() {
        m_labelDungeonName.text = SingletonComponent<NBLocalization>.Instance.Get ("common_unknown_label");
        m_spriteTextNew.enabled = false;
    }

    protected override void Awake() {
        base.Awake();
    }

    protected override void Start() {
        base.Start();

        Dbg.Assert(m_labelDungeonName, "Null referenced");
        Dbg.Assert(m_spriteTextNew, "Null referenced");
        Dbg.Assert(m_spriteLock, "Null referenced");
    }

    public void SetLock(bool p_isLocked, string p_reason = "")
    {
        m_isLocked = p_isLocked;
        SetSpriteState();
    }

    public void SetSpriteState()
    {
        // A locked cell shows the lock sprite, gets a gray frame and hides the new marker.
        if (m_isLocked)
        {
            m_spriteLock.enabled = true;
            m_spriteAreaFrame.color = Color.gray;
            m_spriteTextNew.enabled = false;
        }
        else
        {
            m_spriteLock.enabled = false;
            m_spriteAreaFrame.color = Color.white;
            m_spriteTextNew.enabled = !m_data.cleared && !m_data.visited;
        }
    }

    public bool GetLock()
    {
        return m_isLocked;
    }

    /// <summary>
    /// Without an event target nothing happens. A locked cell returns before the tap sound, so it
    /// stays silent.
    /// </summary>
    void OnClick() {
        if (m_eventTarget) {
            if (m_isLocked)
                return;

            SingletonComponent<SoundManager>.Instance.PlayPlaylist("list_ui_secondary_ui_tap", 0.5f);

            m_eventTarget.SendMessage("OnEventCellEvent", this, SendMessageOptions.DontRequireReceiver);
        }

    }
}
