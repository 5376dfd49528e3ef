/*
 * Builds a horizontally paged banner view from DailyManager.PromoDatas, with one full-width
 * PromotionWindow cell and one page dot for each handled promotion. Awake sizes the clip area and
 * hooks the press listener, and Start builds the pages, so ShowOnlyGacha must be set before Start
 * to filter them. OnPressed chooses the target page on release. Update then pushes the scroll
 * momentum toward that page and redraws the dots until the view is within 20 units of it.
 */
using UnityEngine;
using System.Collections.Generic;


public class PromotionPopup : MonoBehaviour
{
	public PromotionPopupGrid m_grid;
    public UIDraggablePanel m_scrollView;

    private int curPage;
	private bool m_release;
    /// <summary>
    /// Read only by SetupDisplay; when it is true, only gacha promotions become pages.
    /// </summary>
    private bool m_showOnlyGacha = false;
		
    [SerializeField] private UIAnchor m_closeBtnUiAnchor;
    [SerializeField] private UISprite m_pageDotTemplate;
    /// <summary>
    /// Horizontal spacing between page dots, while dotTop is their fixed local y.
    /// </summary>
    [SerializeField] private float dotGap = 50;
    [SerializeField] private float dotTop = -280;
    public bool ShowOnlyGacha {
        get { return m_showOnlyGacha; }
        set { m_showOnlyGacha = value; }
    }

	void Awake()
	{
        m_screenWidth = Screen.width;
        m_screenHeight = Screen.height;

		// Scaling the panel to the x axis limits dragging to horizontal movement.
		m_scrollView.scale = Vector3.right;
        
        m_grid.transform.localScale = Vector3.one;

        UIEventListener.Get(m_scrollView.gameObject).onPress += OnPressed;

        UIPanel panel = m_scrollView.GetComponent<UIPanel>();
        // Converts the screen width to UI units, replacing the raw Screen.width stored above. This
        // converted width serves as each page's width and the snap step, while the height stays in
        // screen pixels.
        m_screenWidth = Screen.width * GLOBAL.ORTHO_RATIO / GLOBAL.UI_SCALE_FACTOR;
        panel.clipRange = new Vector4(0, 0, m_screenWidth, GLOBAL.PROMOTION_UI_HEIGHT);
        m_grid.hSpace = 0;

        m_closeBtnUiAnchor.uiCamera = UIPopupController.Instance.GetPopupCamera();
    }
		
	protected void OnPressed(GameObject source, bool isPressed)
	{
		m_release = !isPressed;
		if(m_release)
		{
			// Maps the release position to the nearest page. With a width of 960 and a position of
			// -1200, x is -1680, and -1680 / -960 = 1.75 floors to page 1 with a target of -960.
			// The result is then clamped to the existing pages.
			float x = m_scrollView.transform.localPosition.x - m_screenWidth/2;
			curPage = Mathf.FloorToInt(x / -m_screenWidth);
			if(curPage < 0)
				curPage = 0;
			if(curPage >= pageDots.Count && pageDots.Count > 0)
				curPage = pageDots.Count - 1;
			Dbg.Log("[Info] Page: " + curPage + " , current scroll view pos: " + m_scrollView.transform.localPosition.x + " ,target pos: " + curPage * -m_screenWidth, Dbg.NBLogType.COMMON_LOG);
			isSnapped = false;
		}
        else
        {
            // Pressing stops any snapping so it does not fight the drag.
            isSnapped = true;
        }
	}
	
    public void SetupDisplay()
    {
        if (m_grid != null)
        {
            int index = 0;
            foreach (PromotionData tempPromoData in SingletonComponent<DailyManager>.Instance.PromoDatas)
            {
                // Filtered-out entries add no cell and no dot, and they do not advance index.
                if (ShowOnlyGacha && tempPromoData.PromoType != "gacha")
                {
                    Dbg.Log("Only need to show gacha type promotion banner, current one is : " + tempPromoData.PromoType, Dbg.NBLogType.COMMON_LOG);
                    continue;
                }
                if (tempPromoData.PromoType == "gacha" ||
                    tempPromoData.PromoType == "event" ||
                    tempPromoData.PromoType == "shop" ||
                    tempPromoData.PromoType == "url")
                {
                    m_grid.AddData(tempPromoData);
                    float realWidth = m_screenWidth;
                    PromotionWindow tempPromoWindow = m_grid.AddCell(realWidth, 0);
                    tempPromoWindow.ExtendCollider(realWidth, m_screenHeight * 0.65f);
                    // Every handled type hides the action button and inventory cells and loads its
                    // background. Gacha does not hide the set item icon or the item info, while
                    // event, shop and url hide both.
                    if (tempPromoData.PromoType == "gacha")
                    {
                        tempPromoWindow.EnablePromoActionBtn(false);
                        tempPromoWindow.HideInventoryCells();
                        tempPromoWindow.LoadBackgroundTexture();
                    }
                    else if (tempPromoData.PromoType == "event")
                    {
                        tempPromoWindow.EnablePromoActionBtn(false);
                        tempPromoWindow.HideInventoryCells();
                        tempPromoWindow.HideSetItemIcon();
						tempPromoWindow.EnablePromoItemInfo(false);
                        tempPromoWindow.LoadBackgroundTexture();
                    }
                    else if (tempPromoData.PromoType == "shop")
                    {
                        tempPromoWindow.EnablePromoActionBtn(false);
                        tempPromoWindow.HideInventoryCells();
                        tempPromoWindow.HideSetItemIcon();
						tempPromoWindow.EnablePromoItemInfo(false);
                        tempPromoWindow.LoadBackgroundTexture();
                    }
                    else if (tempPromoData.PromoType == "url")
                    {
                        tempPromoWindow.EnablePromoActionBtn(false);
                        tempPromoWindow.HideInventoryCells();
                        tempPromoWindow.HideSetItemIcon();
                        tempPromoWindow.LoadBackgroundTexture();
						tempPromoWindow.EnablePromoItemInfo(false);
                    }
                    GameObject sign = Instantiate(m_pageDotTemplate.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
                    sign.transform.parent = transform;
                    // Dots are centred on the full PromoDatas count: with 3 entries and a gap of
                    // 50, they sit at -50, 0 and 50.
                    sign.transform.localPosition = 
                                            new Vector3(-(SingletonComponent<DailyManager>.Instance.PromoDatas.Count - 1)
                                        * dotGap / 2 + index * dotGap, dotTop, -25);//set the position
                    UISprite newDot = sign.GetComponent<UISprite>();
                    pageDots.Add(newDot);
                    index++;
                }
                else
                {
                    Dbg.LogEx("Unknown or not handled promotype : {0}", Dbg.NBLogType.COMMON_LOG, new string[] { tempPromoData.PromoType });
                }
            }
        }
        else
        {
            Dbg.LogWarn("[Warn] Unable to find grid under the PromotionPopup", Dbg.NBLogType.COMMON_WARNING);
        }
        // Highlights the first page's dot, because curPage stays 0 until a release changes it.
        UpdatePageDotStatus(curPage);
    }

	void Start ()
	{
        SetupDisplay();
    }

	private bool isSnapped = true;
    /// <summary>
    /// These defaults are replaced in Awake.
    /// </summary>
    private float m_screenWidth = 960f;
    private float m_screenHeight = 640f;

    //Page Dots Stuff
    private List<UISprite> pageDots = new List<UISprite>();

    void UpdatePageDotStatus(int p_curPage)
    {
        foreach (UISprite dot in pageDots)
        {
            // Every dot is dimmed to grey first, then only the current page's dot turns white. An
            // index past the end of the list leaves all dots grey.
            dot.color = new Color(72f / 256, 72f / 256, 72f / 256, 1);
        }
        if (p_curPage < pageDots.Count)
        {
            pageDots[p_curPage].color = Color.white;
        }
    }

	void Update ()
	{
		if(!isSnapped)
		{
			// Within 20 units of the target the momentum is cleared and snapping ends. Otherwise a
			// fixed momentum of 15 pushes toward the target each frame.
			float targetX = curPage * -m_screenWidth;
			if(m_scrollView.transform.localPosition.x < targetX - 20)
			{
				m_scrollView.currentMomentum = new Vector3(15, 0, 0);
                UpdatePageDotStatus(curPage);
			}
			else if(m_scrollView.transform.localPosition.x > targetX + 20)
			{
				m_scrollView.currentMomentum = new Vector3(-15, 0, 0);
                UpdatePageDotStatus(curPage);
			}
			else
			{
				m_scrollView.currentMomentum = Vector3.zero;
				isSnapped = true;
                UpdatePageDotStatus(curPage);
			}
		}
	}
}
