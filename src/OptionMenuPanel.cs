/*
 * Options panel that shows or hides the promo code button according to the game settings flag, and
 * sets its badge to the count of active promo codes. Both are refreshed on enable and whenever the
 * promo code badge message arrives while the panel is enabled. Awake records each button's local
 * position. When the promo code option is off, every button is shifted right by m_offset from that
 * origin; when the option is on, each button goes back to its origin.
 */
using UnityEngine;
using System.Collections.Generic;

public class OptionMenuPanel : StandardMenuPanel
{
	[SerializeField] private UIBadge m_promoCodeBadge;
	[SerializeField] private GameObject m_promoCodeButton;
	
	
	private List<Vector3> buttonOrigin;
	
	[SerializeField]
	private float m_offset = 150.0f;
	
	public override void OnEnable()
	{
		base.OnEnable();
		
		Messenger.AddListener("promocode_update_badge", OnPromoCodeUpdate);
		
		Init();
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
		
		Messenger.RemoveListener("promocode_update_badge", OnPromoCodeUpdate);
	}
	
	private void OnPromoCodeUpdate()
	{
		//Check flag for Promo Code button
		EnablePromoCode();
		if(null != m_promoCodeBadge)
		{
			DailyManager tmpDailyMgr = SingletonComponent<DailyManager>.Instance;
			if(null != tmpDailyMgr && null != tmpDailyMgr.m_promoCodeDatas)
			{
				int tmpNum = tmpDailyMgr.GetActivePromoCodeDataCount(true);
				m_promoCodeBadge.SetNumber(tmpNum);
			}
		}
	}
	
	private void EnablePromoCode()
	{
		bool tmpEnable = GLOBAL.GAME_SETTINGS.enable_promo_code;
		if(null != m_promoCodeButton)
		{
			m_promoCodeButton.SetActiveRecursively(tmpEnable);
		}
		
		for(int idx = 0; idx < buttons.Length; ++idx)
		{
			GameObject tmpButton = buttons[idx];
			if(null == tmpButton)
				continue;
			// With the default offset of 150, a button stored at x = -200 moves to -50 when promo
			// codes are disabled. Because x is recomputed from the origin each time, repeated
			// updates never stack offsets.
			float tmpX = tmpEnable ? buttonOrigin[idx].x : buttonOrigin[idx].x + m_offset;
			// buttonOrigin holds one entry per slot, so indices line up with buttons.
			tmpButton.transform.SetLocalX(tmpX);
		}
	}
	
	private void Init()
	{
		OnPromoCodeUpdate();
	}
	
	private void GetButtonOrigin()
	{
		buttonOrigin = new List<Vector3>();
		for(int idx = 0; idx < buttons.Length; ++idx)
		{
			GameObject tmpButton = buttons[idx];
			if(null == tmpButton)
			{
				// A zero placeholder keeps slot indices aligned with buttons when an entry is
				// null.
				buttonOrigin.Add(Vector3.zero);
				continue;
			}
			// Local positions are stored, matching how EnablePromoCode applies them.
			buttonOrigin.Add(tmpButton.transform.localPosition);
		}
	}
	
	protected void Awake()
	{
		GetButtonOrigin();
	}
	
	private void OnDestroy()
	{
		buttonOrigin.Clear();
		buttonOrigin = null;
	}
	
	protected override void Start()
	{
		// Start needs at least two buttons; it hides the first and shows the second.
		if(buttons.Length < 2) return;
		if(null == buttonOrigin)
		{
			buttonOrigin = new List<Vector3>();
			for(int i=0;i<buttons.Length;i++)
			{
				GameObject go = buttons[i];
				buttonOrigin.Add(null != go ? go.transform.localPosition : Vector3.zero);
			}
		}
		buttons[0].SetActiveRecursively(false);
		buttons[1].SetActiveRecursively(true);
	}
}
