using UnityEngine;
using System;
using System.Collections.Generic;
using Models;
using ServiceCalls;


/// <summary>
/// Gacha manager.
/// </summary>
public class GachaManager : SingletonComponent<GachaManager>
{

	/// <summary>
	/// Enum values are the server's event ids, so they are not sequential; GachaPrice and
	/// PlayGachaEvent look events up by these numbers.
	/// </summary>
	public enum GachaID
	{
		Unknown = 0,
		Social = 1,
		SocialMulti = 2,
		PremiumSingle = 6,
		PremiumMulti = 10,
		ElementSingle = 5,
		ElementMulti = 9,
		LuckyGacha = 11,
		SetMulti = 13,
		FourStarItem = 4,
	}

	public enum GachaStatus
	{
		Unknown = 0,
		Pending = 1,
		Active = 2,
		Expiring = 3,
		Expired = 4,
		Cancelled = 5,
		Stopped = 6,
	}
	private int m_lastHolyDiamondsRewards = 0;

	public delegate void GachaCallback(Services.ServiceHandle p_handle);

	private Dictionary<int, GachaEventsInfo> m_gachaEvents = new Dictionary< int, GachaEventsInfo >();
	private GachaCallback m_successCb;
	private GachaCallback m_failCb;
	private List<ServerInventoryItem> m_lastResult = new List<ServerInventoryItem>();
    private uint m_requestId = 0;
    private GachaEventsInfo m_previousGachaEvent = null;
	private ItemDetails m_lastItemResult = null;



    /// <summary>
    /// ElementSingle, ElementMulti and SocialMulti are not accepted here, even though
    /// PlayGachaEvent can route them.
    /// </summary>
    public static bool IsValidGachaID(int p_gachaID)
    {
        return 
            p_gachaID == (int)GachaID.Social ||
            p_gachaID == (int)GachaID.PremiumSingle ||
            p_gachaID == (int)GachaID.SetMulti ||
            p_gachaID == (int)GachaID.PremiumMulti || 
            p_gachaID == (int)GachaID.FourStarItem ||
            p_gachaID == (int)GachaID.LuckyGacha;
    }
    
 	/// <summary>
    /// Play single elemental gacha.
    /// </summary>
    /// <param name='p_success'>
    /// Success callback.
    /// </param>
    /// <param name='p_fail'>
    /// Fail callback.
    /// </param>
    public void PlayElementSingleGacha(GachaCallback p_success, GachaCallback p_fail, bool p_isTutorial, bool p_isRetry = false)
    {
        // GetEventById returns null when no active event has this id, and PlayGachaEvent then
        // calls the fail callback with a null handle.
        PlayGachaEvent(GetEventById((int)GachaID.ElementSingle),p_success,p_fail, p_isTutorial, p_isRetry);
	}


    /// <summary>
    /// Play a multi elemental gacha .
    /// </summary>
    /// <param name='p_success'>
    /// Success callback.
    /// </param>
    /// <param name='p_fail'>
    /// Fail callback.
    /// </param>
    public void PlayElementMultiGacha(GachaCallback p_success, GachaCallback p_fail, bool p_isTutorial, bool p_isRetry = false)
    {
        PlayGachaEvent(GetEventById((int)GachaID.ElementMulti),p_success,p_fail, p_isTutorial,p_isRetry);
	}

    /// <summary>
    /// Play a single premium gacha.
    /// </summary>
    /// <param name='p_success'>
    /// Success callback.
    /// </param>
    /// <param name='p_fail'>
    /// Fail callback.
    /// </param>
    public void PlayPremiumSingleGacha(GachaCallback p_success, GachaCallback p_fail, bool p_isTutorial, bool p_isRetry)
    {
        PlayGachaEvent(GetEventById((int)GachaID.PremiumSingle),p_success,p_fail, p_isTutorial,p_isRetry);
	}

    /// <summary>
    /// Play the multi premium gacha.
    /// </summary>
    /// <param name='p_success'>
    /// Success callback.
    /// </param>
    /// <param name='p_fail'>
    /// Fail callback.
    /// </param>
    public void PlayPremiumMultiGacha(GachaCallback p_success, GachaCallback p_fail, bool p_isTutorial, bool p_isRetry)
    {
        PlayGachaEvent(GetEventById((int)GachaID.PremiumMulti),p_success,p_fail, p_isTutorial,p_isRetry);       
	}

    /// <summary>
    /// Play the social gacha.
    /// </summary>
    /// <param name='p_success'>
    /// Success callback.
    /// </param>
    /// <param name='p_fail'>
    /// Fail callback.
    /// </param>
    public void PlaySocialGacha(GachaCallback p_success, GachaCallback p_fail, bool p_isTutorial, bool p_isRetry = false)
    {
        PlayGachaEvent(GetEventById((int)GachaID.Social),p_success,p_fail, p_isTutorial,p_isRetry);
	}

    /// <summary>
    /// Play the multi social gacha.
    /// </summary>
    /// <param name='p_success'>
    /// Success callback.
    /// </param>
    /// <param name='p_fail'>
    /// Fail callback.
    /// </param>
    public void PlaySocialMultiGacha(GachaCallback p_success, GachaCallback p_fail, bool p_isTutorial, bool p_isRetry = false)
    {
        PlayGachaEvent(GetEventById((int)GachaID.SocialMulti),p_success,p_fail, p_isTutorial,p_isRetry);
	}

    public void PlayLuckyGacha(GachaCallback p_success, GachaCallback p_fail, bool p_isTutorial = false, bool p_isRetry = false)
    {
        PlayGachaEvent(GetEventById((int)GachaID.LuckyGacha), p_success, p_fail, p_isTutorial, p_isRetry);
    }

    public void PlaySetMultiGacha(GachaCallback p_success, GachaCallback p_fail, bool p_isTutorial, bool p_isRetry)
    {
        PlayGachaEvent(GetEventById((int)GachaID.SetMulti), p_success, p_fail, p_isTutorial, p_isRetry);
    }

    /// <summary>
    /// Gets the price of the last gacha played.
    /// </summary>
    /// <value>
    /// The last gacha price.
    /// </value>
    public int PreviousGachaPrice {
        get {
           return GachaPrice(m_previousGachaEvent); // Call GachaPrice
        }
    }

	/// <summary>
    /// Gets the price of the social gacha event.
    /// </summary>
    /// <value>
    /// The social gacha price.
    /// </value>
    public int SocialGachaPrice {
        get {
            return GachaPrice(GetEventById((int)GachaID.Social)); // Call GachaPrice
        }
    }

	/// <summary>
    /// Gets the price of the multi social gacha event.
    /// </summary>
    /// <value>
    /// The multi social gacha price.
    /// </value>
    public int MultiSocialGachaPrice {
        get {
            return GachaPrice(GetEventById((int)GachaID.SocialMulti)); // Call GachaPrice
        }
    }

	/// <summary>
    /// Gets the price of the premium single gacha event.
    /// </summary>
    /// <value>
    /// The single premium price.
    /// </value>
    public int SinglePremiumPrice {
        get {
            return GachaPrice(GetEventById((int)GachaID.PremiumSingle)); // Call GachaPrice
        }
    }


	/// <summary>
    /// Gets the price of the premium multi gacha event.
    /// </summary>
    /// <value>
    /// The multi premium price.
    /// </value>
    public int MultiPremiumPrice {
        get {
            return GachaPrice(GetEventById((int)GachaID.PremiumMulti)); // Call GachaPrice
        }
    }

	/// <summary>
    /// Gets the price of the single elemental gacha event.
    /// </summary>
    /// <value>
    /// The single element price.
    /// </value>
    public int SingleElementPrice {
        get {
            return GachaPrice(GetEventById((int)GachaID.ElementSingle)); // Call GachaPrice
        }
    }

	/// <summary>
    /// Gets the price of the multi elemental gacha event.
    /// </summary>
    /// <value>
    /// The multi element price.
    /// </value>
    public int MultiElementPrice {
        get {
            return GachaPrice(GetEventById((int)GachaID.ElementMulti)); // Call GachaPrice
        }
    }

    /// <summary>
    /// Gets the price of the Lucky Gacha
    /// </summary>
    /// <value>
    /// The single lucky price.
    /// </value>
    public int SingleLuckyPrice
    {
        get
        {
            return GachaPrice(GetEventById((int)GachaID.LuckyGacha)); // Call GachaPrice
        }
    }

    /// <summary>
    /// Gets the price of the set multi
    /// </summary>
    /// <value>
    /// The multi set price.
    /// </value>
    public int MultiSetPrice
    {
        get
        {
            return GachaPrice(GetEventById((int)GachaID.SetMulti)); // Call GachaPrice
        }
    }
    // Helper functions 

    // Whether the gacha is from promotion or not
    public bool IsFromPromotion
    {
        get;
        set;
    }

    /// <summary>
    /// Reading this property clears it, so a second read returns 0 until another draw adds to the
    /// amount.
    /// </summary>
    public int lastHolyDiamondsRewards
    {        
        get{
            int temp = m_lastHolyDiamondsRewards;
            m_lastHolyDiamondsRewards = 0;
            return temp;
        }
        private set{
            m_lastHolyDiamondsRewards = value;
        }
    }
	/// <summary>
    /// Gachas the price.
    /// </summary>
    /// <returns>
    /// The price.
    /// </returns>
    /// <param name='p_gachaEvent'>
    /// The gacha event.
    /// </param>
    private int GachaPrice(GachaEventsInfo p_gachaEvent)
    {
        // Check for invalid gacha & cost
        if (p_gachaEvent != null)
        {
            // The price is cast to int; a negative value is logged but still returned to the
            // caller.
            int price = (int)p_gachaEvent.price;

            // Handle invalid price, price cannot be negative.
            if (price < 0)
            {
                Dbg.LogError("The Gacha price is negative!!", Dbg.NBLogType.COMMON_ERROR);
            }

            return price;
        }

        // Handle when p_gachaEvent is null.
        Dbg.LogError("No price was found for p_gachaEvent. Return -1 price", Dbg.NBLogType.COMMON_ERROR);
        // -1 tells the caller that no active event was found, which is distinct from a zero price.
        return -1;
	}

    /// <summary>
    /// Plays the gacha event.
    /// </summary>
    /// <param name='p_gachaEvent'>
    /// Gacha Event info.
    /// </param>
    /// <param name='p_success'>
    /// Success callback.
    /// </param>
    /// <param name='p_fail'>
    /// Fail callback.
    /// </param>
    private void PlayGachaEvent(GachaEventsInfo p_gachaEvent, GachaCallback p_success, GachaCallback p_fail, bool p_isTutorial, bool p_isRetry)
    {
        // Callers of the Play methods must accept a null handle in the fail callback for this
        // case.
        if (p_gachaEvent == null)
        {
            Dbg.LogError("Gacha Event is not recognize / available. Call the fail callback if any.", Dbg.NBLogType.COMMON_ERROR);
            if (p_fail != null)
            {
                p_fail(null);
            }
            return;
        }

        // Only one pair of callbacks is stored, so a new draw or refresh started before the
        // previous reply arrives replaces the earlier caller's callbacks.
        m_successCb = p_success;
        m_failCb = p_fail;

        // Generate a request id
        if (!p_isRetry)
            m_requestId = (uint)(UnityEngine.Random.value * uint.MaxValue);

        // Call either the single or multi gacha service
        int gachaId = int.Parse(p_gachaEvent.id);
        // Ids in neither list send no request and invoke no callback, yet they still become the
        // previous event below.
        if (gachaId == (int)GachaID.PremiumSingle ||
            gachaId == (int)GachaID.Social ||
            gachaId == (int)GachaID.ElementSingle ||
            gachaId == (int)GachaID.LuckyGacha)
        {
            // A retry keeps the previous request id, so the server can match it to the earlier
            // attempt. For example, a value of 0.5 gives an id of about 2147483647.
            SingletonComponent<Services>.Instance.PlayGacha(SingletonComponent<Services>.Instance.ValladorId, SingletonComponent<Services>.Instance.DeviceId, p_gachaEvent.id, m_requestId.ToString(), false, OnGachaSuccess, OnGachaFail, p_isTutorial);
        }
        else if (gachaId == (int)GachaID.PremiumMulti ||
            gachaId == (int)GachaID.ElementMulti ||
            gachaId == (int)GachaID.SetMulti ||
            gachaId == (int)GachaID.SocialMulti)
        {
            SingletonComponent<Services>.Instance.PlayMultiGacha(SingletonComponent<Services>.Instance.ValladorId, SingletonComponent<Services>.Instance.DeviceId, p_gachaEvent.id, m_requestId.ToString(), OnGachaSuccess, OnGachaFail);
        }
        
        // This is set after the request is sent, so PreviousGachaPrice already reflects this draw
        // while it is still pending.
        m_previousGachaEvent = p_gachaEvent;
    }

    /// <summary>
    /// Gets the last gacha play result.
    /// </summary>
    /// <returns>
    /// Last gacha result.
    /// </returns>
    public List<ServerInventoryItem> GetLastGachaResult()
    {
        return m_lastResult;
    }

    /// <summary>
    /// Gets the last item result.
    /// </summary>
    /// <returns>
    /// The last item result.
    /// </returns>
	public ItemDetails GetLastItemResult()
	{
		return m_lastItemResult;
	}


    /// <summary>
    /// Refreshes all available gacha events and updates relevant information.
    /// </summary>
    public void RefreshGachaEvents(GachaCallback p_success, GachaCallback p_fail)
    {
        // Assign the calls back
        m_successCb = p_success;
        // These share the fields used by the draw calls, so a refresh started during a draw takes
        // over that draw's callbacks.
        m_failCb = p_fail;

        SingletonComponent<Services>.Instance.GetAllGachaEvents(OnRefreshGachaEventSuccess, OnRefreshGachaEventFail);
    }


    /// <summary>
    /// Inits the gacha events.
    /// </summary>
    /// <param name='_gachaEvents'>
    /// Gacha events.
    /// </param>
    public void InitGachaEvents(List< GachaEventsInfo > _gachaEvents)
    {
        // Check for bad data
        if (_gachaEvents == null)
        {
            Dbg.LogError("Gacha events could not be identified. The gacha Data might be outdated.", Dbg.NBLogType.COMMON_ERROR);
            return;
        }

        // Update the gacha events with the available events
        m_gachaEvents.Clear();
        // Only Active events are kept; Pending, Expiring and other statuses are dropped, so their
        // draws and prices become unavailable.
        foreach(GachaEventsInfo gacha in _gachaEvents)
        {
            int status = 0; // GachaStatus, 1- Pending, 2- Active, 3- Expiring, 4- Expired
            int gachaId = 0;

            // A status or id that fails to parse stays at 0, which never matches Active, so that
            // event is skipped.
            NBGeneric.TryParse(gacha.gacha_status_id, out status);
            NBGeneric.TryParse(gacha.id, out gachaId);

            if (status == (int)GachaStatus.Active)
            {
                // Add throws if two active events share an id.
                m_gachaEvents.Add(gachaId,gacha);
            }
        }      
    }

    // Handlers 
    private void OnRefreshGachaEventSuccess(Services.ServiceHandle p_handle)
    {
        // Init gacha event.
        InitGachaEvents((List<GachaEventsInfo>) p_handle.returnValue);

        // Ensure that all gacha events are valid.
        // The GachaPrice will receive a warning if the gacha event information is invalid.
        foreach(GachaEventsInfo gachaEvent in m_gachaEvents.Values)
        {
            // If any active event has a negative price, the whole refresh is reported as a failure
            // even though the events are already stored.
            if (gachaEvent == null || gachaEvent.price < 0)
            {
                Dbg.LogError("One of the gacha event has incorrect information!!", Dbg.NBLogType.COMMON_ERROR);

                if (m_failCb != null)
                {   
                    m_failCb(p_handle);
                    // The callback is cleared so that it fires at most once for each refresh.
                    m_failCb = null;
                }

                return;
            }
        }

        if (m_successCb != null)
        {
            m_successCb(p_handle);
            m_successCb = null;
        }
    }

    private void OnRefreshGachaEventFail( Services.ServiceHandle p_handle, string p_error )
    {
        Dbg.LogError("OnRefreshGachaEventFail: " + ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_ERROR);
        if (m_failCb != null)
        {
            m_failCb( p_handle );
            m_failCb = null;
        }
    }

    private void OnGachaSuccess( Services.ServiceHandle p_handle )
    {
        // Got the result data.
        Models.GachaResult result = (Models.GachaResult)p_handle.returnValue;
        PlayerData pd = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        if (result.characterDetails != null)
        {
            // This must run before SetCurrency, because the difference is taken against the stored
            // balance. For example, 120 from the server minus 100 stored adds 20; spending can
            // make it negative.
            m_lastHolyDiamondsRewards += result.characterDetails.currencies.holyDiamonds - pd.details.currencies.holyDiamonds;

            SingletonComponent<PlayerDataManager>.Instance.SetCurrency( result.characterDetails.currencies );
            SingletonComponent<PlayerDataManager>.Instance.SetPlayerData(result.characterDetails);
        }

		// Callback for success
        m_lastResult = result.items;
        
        bool allLoadSuccess = true;

        foreach(ServerInventoryItem item in m_lastResult)
        {
            ItemDetails itemDetail = SingletonComponent< InventoryManager >.Instance.AddItemFromServer(item, true);
            // One failed item makes the whole draw report failure, but the rest are still added to
            // the inventory.
            allLoadSuccess &= itemDetail != ItemManager.s_NULL_DATA;
            // Only the last item of a multi draw is kept here.
            m_lastItemResult = itemDetail;
        }

        if (allLoadSuccess)
        {
            // Unlike the refresh handlers, the draw handlers keep their callbacks after firing, so
            // the same ones fire again if a retry is made.
            if (m_successCb != null)
            {
                m_successCb(p_handle);
            }
        }
        else
        {
            // If we have failed to create items, we need to treat it as an error since
            // we cannot guarantee that the ui will have the necessary information.
            if (m_failCb != null)
            {
                m_failCb(p_handle);
            }
        }
    }

    private void OnGachaFail( Services.ServiceHandle p_handle, string p_error )
    {
        Dbg.LogWarn("Multiple gacha failed: " + ServiceCallUtils.GetErrorMessage(p_handle), Dbg.NBLogType.COMMON_WARNING);

        // Get payload
        if (p_handle != null && p_handle.returnJson != null)
        {
            // A failed draw may still return the updated character, which is applied so local
            // balances match the server.
            JSONObject payload = p_handle.returnJson.GetField("payload");
            if (payload != null)
            {
                JSONObject character = payload.GetField("character");
                if (character != null)
                {
                    CharacterAccountDetails characterAccountDetail = new CharacterAccountDetails();
                    ServiceCallUtils.SetCharacterFromPayload(character, ref characterAccountDetail);
                    SingletonComponent<PlayerDataManager>.Instance.SetPlayerData(characterAccountDetail);
                }
            }
        }
        if (m_failCb != null)
        {
            m_failCb( p_handle );
        }
    }

    /// <summary>
    /// Gets the gacha Information specified by the p_eventId.
    /// </summary>
    /// <returns>
    /// The event by identifier.
    /// </returns>
    /// <param name='p_eventId'>
    /// P_event identifier.
    /// </param>
    public GachaEventsInfo GetEventById( int p_eventId )
    {
        // This returns null for ids that are missing or not active, instead of throwing.
        if(m_gachaEvents == null || !m_gachaEvents.ContainsKey(p_eventId))
        {
            return null;
        }
        return m_gachaEvents[p_eventId];
    }

	public string GetCurrentElementName()
	{
        GachaEventsInfo lGachaEvent = GetEventById((int)GachaID.ElementSingle);
        if (lGachaEvent != null)
            return lGachaEvent.element;
		// "none" is returned when no single-element event is active.
		return "none";
	}

    /// <summary>
    /// Returns the previous Gacha Envent object
    /// </summary>
    /// <returns>The last gacha event.</returns>
	public GachaEventsInfo GetLastGachaEvent(){
        return m_previousGachaEvent;
    }

}
