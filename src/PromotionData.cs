/*
 * Holds one promotion: schedule, per-language image URL and MD5 pairs, linked items and
 * localization keys, plus runtime UI state such as the downloaded texture and its sprite.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PromotionData {
	public int Id;
	public string PromoType = string.Empty;
	public string Name = string.Empty;
	public string EventId = string.Empty;
	/// <summary>
	/// new DateTime() is DateTime.MinValue until a real time is assigned.
	/// </summary>
	public DateTime StartDateTime = new DateTime();
	public DateTime EndDateTime = new DateTime();
	public string ImgUrl = string.Empty;
	public string ImgMd5 = string.Empty;
	public string ImgUrlEn = string.Empty;
	public string ImgMd5En = string.Empty;
	public string ImgUrlJp = string.Empty;
	public string ImgMd5Jp = string.Empty;
	public string ImgUrlCht = string.Empty;
	public string ImgMd5Cht = string.Empty;
	public string ImgUrlChs = string.Empty;
	public string ImgMd5Chs = string.Empty;
	public string ImgUrlKr = string.Empty;
	public string ImgMd5Kr = string.Empty;
	public string Url = string.Empty;
	public List<PromoItemData> PromoItems = new List<PromoItemData>();
    public string ItemSetTitleL10NKey = string.Empty;
    public string ItemSetDescL10NKey = string.Empty;

    /// <summary>
    /// A texture is allocated for every instance at construction, sized from GLOBAL in ARGB4444
    /// without mipmaps, so instances must be created on Unity's main thread.
    /// </summary>
    public Texture2D TexFromWeb = new Texture2D(GLOBAL.PROMOTION_UI_WIDTH, GLOBAL.PROMOTION_UI_HEIGHT, TextureFormat.ARGB4444, false);

    public UISprite BackgroundSprite;
    public bool TextureDownloaded;
    public long endTime;
    
    /// <summary>
    /// The summary includes only ImgUrl, none of the localized image URLs.
    /// </summary>
    public override string ToString()
	{
		return string.Format("PromotionData Id: {0}, PromoType: {1}, Name: {2}, EventId: {3}, StartDateTime: {4}, EndDateTime: {5}, ImgUrl: {6}, Items: {7}", Id, PromoType, Name, EventId, StartDateTime.ToString(), EndDateTime.ToString(), ImgUrl, PromoItemsToString());
	}
	
	/// <summary>
	/// Joins each item's ToString followed by a space; an empty list gives an empty string.
	/// </summary>
	public string PromoItemsToString()
	{
		string result = string.Empty;
		foreach (PromoItemData temp in PromoItems)
		{
			result += temp.ToString() + " ";
		}
		return result;
	}
}
