/*
 * Displays one store item in the shop grid. When the cell is enabled, it fills its name, price and
 * diamond-total labels from the bound ServerStoreItem. It also shows a free-diamonds badge and a
 * most-popular or best-value banner, adding a language suffix to each sprite name.
 * SetShopCellTarget wires the cell's button to send OnShopCellClick to a given object, and greys
 * out and disables hidden items.
 */
using UnityEngine;
using Models;

/// <summary>
/// Shop Cell
/// </summary>
public class ShopCell : NBUIGridCell<ServerStoreItem>
{	
	public UILabel m_label;
	public UILabel m_labelPrice;
	public UILabel m_labelDiamonds;
	public UISprite m_uiSprite;

	[SerializeField]	private UISprite			m_bannerBg;
	[SerializeField]	private UISprite			m_bannerTitle;
	
	[SerializeField]	private UISprite			m_freeDiamondsSprite;
	[SerializeField]	private UILabel				m_freeDiamondsLabel;

	#region Getter/Setter
	public UILabel Label
	{
		get { return m_label; }
	}
	
	public UISprite Sprite
	{
		get { return m_uiSprite; }
	}
	
	/// <summary>
	/// Reads and writes the base grid cell's data unchanged.
	/// </summary>
	public override ServerStoreItem data
	{
		get
		{
			return base.data;
		}
		set
		{
			base.data = value;
		}
	}
	#endregion
	
	protected override void Awake ()
	{
		base.Awake();
	}
	
	protected override void Start()
	{
		base.Start();
	}
	
	private void OnEnable()
	{
		// The data is read each time the cell is enabled, so it must be assigned before activation
		// for anything to show.
		ShowShopCellData();
	}
	
	private void ShowShopCellData()
	{
		if(data == null)
		{
			Dbg.Log("Cannot show null item.", Dbg.NBLogType.COMMON_LOG);
			return;
		}
		
		// An empty sprite name keeps the sprite already set on the prefab.
		if(m_uiSprite != null && data.spriteName != string.Empty)
		{
			m_uiSprite.spriteName = data.spriteName;
		}
		
		if(m_label != null)
		{
			m_label.text = SingletonComponent<NBLocalization>.Instance != null ? SingletonComponent<NBLocalization>.Instance.Get(data.name) : string.Empty;
		}
		
		if(m_labelPrice != null)
		{
			m_labelPrice.text = data.priceLabel;
		}
		
		if(m_labelDiamonds != null)
		{
			string dDiamondsBuyLabel = SingletonComponent<NBLocalization>.Instance != null ? SingletonComponent<NBLocalization>.Instance.Get("diamond_total_label") : string.Empty;
			// For example, a denomination of 500 gives the localized label, a space, then 500[D].
			m_labelDiamonds.text = dDiamondsBuyLabel + " " + data.denomination.ToString() + "[D]";
		}
		
		SetFreeDiamonds();
		
		SetPopularOrBestValue();
	}
	
	public void SetShopCellTarget(GameObject p_gameObjectTarget)
	{
		if(data == null)
		{
			return;
		}
		
		UIButtonMessage btnMsg = GetComponent<UIButtonMessage>();
		
		if(btnMsg != null)
		{
			btnMsg.enabled = !data.isHidden;
			m_uiSprite.color = data.isHidden ? Color.grey : Color.white;
			btnMsg.target = p_gameObjectTarget;
			btnMsg.functionName = "OnShopCellClick";
			// After wiring, the cell is deactivated; ShowShopCellData runs again when it is next
			// enabled.
			gameObject.SetActiveRecursively(false);
		}
	}
	
	private void SetFreeDiamonds()
	{
		int freeDiamonds = data == null ? 0 : data.freeDiamonds;
		
		if(null != m_freeDiamondsSprite && null != m_freeDiamondsLabel)
		{
			// The badge and its count are shown only when freeDiamonds is above 0.
			m_freeDiamondsSprite.gameObject.SetActiveRecursively(freeDiamonds > 0);
			
			m_freeDiamondsSprite.spriteName = LocalizedSprite("img_discount");
			
			m_freeDiamondsLabel.gameObject.SetActiveRecursively(freeDiamonds > 0);
			m_freeDiamondsLabel.text = freeDiamonds.ToString();
		}
	}
	
	private void SetPopularOrBestValue()
	{
		bool popular = data == null ? false : data.popular;
		bool bestValue = data == null ? false : data.bestValue;
		
		// Popular takes priority over best value. With neither set, the banner name is empty and
		// both banner sprites are hidden.
		string banner = popular ? "txt_mostpop" : bestValue ? "txt_bestvalue" : string.Empty;
		
		if(null != m_bannerBg && null != m_bannerTitle)
		{
			m_bannerBg.gameObject.SetActiveRecursively(popular || bestValue);
			m_bannerTitle.gameObject.SetActiveRecursively(popular || bestValue);
			m_bannerTitle.spriteName = LocalizedSprite(banner);
			m_bannerTitle.MakePixelPerfect();
		}
	}
	
	private string LocalizedSprite(string p_baseName)
	{
		// Without SaveData, the base name is returned with no language suffix.
		if(null == SingletonComponent<SaveData>.Instance)
		{
			return p_baseName;
		}
		
		string language = SingletonComponent<SaveData>.Instance.GameData.Language;
		
		string image = p_baseName;
		// Unlisted languages fall through to the English suffix, so txt_bestvalue becomes
		// txt_bestvalue_en, while Korean gives txt_bestvalue_kr.
		switch(language)
		{
			case "Japanese":
				image += "_jp";
				break;
			case "Chinese_s":
				image += "_cns";
				break;
			case "Chinese_t":
				image += "_cnt";
				break;
			case "Korean":
				image += "_kr";
				break;
			case "English":
			default:
				image += "_en";
				break;
		}
		
		return image;
	}
}
