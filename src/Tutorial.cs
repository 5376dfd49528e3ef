/*
 * Base class for tutorials driven by data. Init turns TutorialData rows into Action records keyed
 * by id, and builds a map from each trigger key to the ids that trigger may enter; Start then runs
 * the first action. Each action names a method that DoAction calls through SendMessage on this
 * GameObject, so subclasses supply step behavior as methods with matching names. Outside events
 * call TryAdvance with a trigger key, and the tutorial moves only to the current action's nextId,
 * and only if that id is listed under the key. Init must run before Start, or Start finds an empty
 * map and does nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Tutorial : MonoBehaviour
{	
	#region Internal Classes
	/// <summary>
	/// String keys that appear in the rows' trigger column and that callers pass to TryAdvance.
	/// </summary>
	public static class TriggerEvent
	{
		public const string		Click					= "click";
		public const string		ButtonLeft      		= "button_Left";
		public const string		ButtonRight      		= "button_Right";
		public const string		ButtonBlock     		= "button_Block";
		public const string		SuperMove				= "super_move";
		public const string		PowerMove       		= "power_move";
		public const string		BattleReady				= "battle_ready";
		public const string		BattleEnd       		= "battle_end";
		public const string		BattleExit				= "battle_exit";
		public const string		SlashBottomLeftToTopRight = "slash_BottomLeftToTopRight";
		public const string		SlashBottomRightToTopLeft = "slash_BottomRightToTopLeft";
		public const string		ClickFusionMenu    		= "click_fusion_menu";
		public const string		ClickOk		    		= "click_ok";
		public const string		ClickCancel		  		= "click_cancel";
		public const string		ClickItem       		= "click_item";
		public const string		ClickEquip       		= "click_equip";
		public const string		ClickMaterialSlot       = "click_material_slot";
		public const string		FusionStart		   		= "fusion_start";
		public const string		FusionDone		   		= "fusion_done";
		public const string		PetFeed					= "click_feed";
		public const string		PetPlay					= "click_train";
		public const string		PetHunt					= "click_hunt";
		public const string		PetHuntTime				= "click_hunt_time";
		public const string		DelayTimeEnd			= "delay_time_end";
	}
	#endregion
	
	#region Fields
	private State 				m_state;
	/// <summary>
	/// The action last handed to DoAction. It is null until the first DoAction, and while null,
	/// TryAdvance returns false.
	/// </summary>
	private Action				m_currentAction;
	private Dictionary<string, Action>	m_actionMap			= new Dictionary<string, Action>();
	/// <summary>
	/// Maps a trigger key to the ids of actions that may be entered on that trigger; one key can
	/// gate several ids.
	/// </summary>
	private Dictionary<string, List<string>> m_triggerMap	= new Dictionary<string, List<string>>();
        
    /// <summary>
    /// Set after the first successful Init, so later calls to Init are ignored.
    /// </summary>
    private bool				m_init					= false;
	#endregion	
	
	#region Properties
	public State 				state { get { return m_state; } set { m_state = value; } }
	#endregion
	
	#region Monobehaviour functions
	protected virtual void OnEnable() {}
	protected virtual void OnDisable() {}
	protected virtual void Awake() {}
	public virtual void Start() 
	{
		if (m_actionMap.Count == 0) 
		{
			return;
		}
		
		// Takes whichever key the dictionary enumerates first and treats that action as the entry
		// point.
		Dictionary<string, Action>.KeyCollection.Enumerator itr = m_actionMap.Keys.GetEnumerator();
		itr.MoveNext();
		string key = itr.Current;
		Action action = m_actionMap[key];
		DoAction(action);
	}
	#endregion
	
	#region Public
	public void Init( TutorialData data )
	{
		// Null data, or a second call after a successful Init, leaves both maps untouched.
		if (data == null)
		{
			return;
		}
		
		if(m_init)
		{
			return;
		}
		
		m_actionMap.Clear();
		m_triggerMap.Clear();
		
		//init action map & trigger map
		foreach (var id in data.Keys)
		{
			TutorialDataRow row = data[id];
			string triggerKey = row.TriggerKey;
            List<string> triggerList = null;
			// Rows that share a trigger key append their ids to the same list.
			if (m_triggerMap.ContainsKey(triggerKey))
			{
				triggerList = m_triggerMap[triggerKey];
			}
			else
			{
                triggerList = new List<string>();
				m_triggerMap.Add(triggerKey, triggerList );
			}
			triggerList.Add(row.Id);
			
			Action action 	= new Action();
			action.id     	= row.Id;
			action.text		= row.SubtitleKey;
			action.function	= row.CallbackStr;
			action.triggerKey = row.TriggerKey;
			action.nextId = row.NextId;
			action.mascotAnim = row.MascotAnim;
			action.mascotFace = row.MascotFacial;
			action.musicName = row.Music;
			action.sfxName = row.Sound;
            action.arg = row.Arg;

            // A duplicate row id makes Add throw, which aborts Init before m_init is set.
            m_actionMap.Add(action.id, action);
		}
		
		//construct prev-next relation
		foreach (var action in m_actionMap.Values)
		{
			//get its next action
            if (m_actionMap.ContainsKey(action.nextId))
			{
				Action nextAction = m_actionMap[action.nextId];	
				nextAction.prevId	= action.id;
                
			}
		}		
		
		m_init = true;			
	}
	
	
	public Action GetActionWithId(string id)
	{
		if (m_actionMap.ContainsKey(id))
		{
			return m_actionMap[id];
		}
		return null;		
	}
    
    public virtual void DoAction(Action action)
    {
        string function = action.function;
        // Calls the named method on every component of this GameObject, passing the Action; a
        // missing method is silently skipped. m_currentAction is assigned after the call, so
        // inside the called method the previous action is still current.
        SendMessage(function, action, SendMessageOptions.DontRequireReceiver);
		m_currentAction = action;
    }

    public void Rollback(Action action)
    {
        // Only moves the current-action pointer and does not run the action. Actions that are not
        // in this map are ignored.
        if (m_actionMap.ContainsValue(action))
        {
            m_currentAction = action;
        }
    }
    public void RollbackAndDoAction(Action action)
    {
        if (action == null )
        {
            return;
        }

        // Runs the action through DoAction only when it belongs to this map; a null action is
        // ignored.
        if (m_actionMap.ContainsValue( action))
        {
            DoAction(action);
        }
    }
	
	public bool TryAdvance(string triggerKey)
	{
		if ( null == m_currentAction)
		{
			return false;
		}
		
		//get id of the NextMove based on the external trigger key
		string nextStateId = m_currentAction.nextId;
		if (CanAdvance(triggerKey, nextStateId))
		{
			// Any id in a trigger list came from a row, so it is a key of m_actionMap.
			Action state = m_actionMap[nextStateId];
			
			// Broadcasts the new id before running the action, so listeners see it first.
			Messenger<string>.Invoke("tutorial_next_action", nextStateId);

			Dbg.Log( "TUTORIAL ACTION ======> " + nextStateId + " ==> " + state.function, Dbg.NBLogType.TUTORIAL );

			DoAction(state);			
			return true;
		}
		return false;
	}
	
	public bool CanAdvance( string triggerKey, string nextStateId )
	{
		if ( !m_triggerMap.ContainsKey(triggerKey) )
		{
			return false;
		}
		
		var triggerList = m_triggerMap[triggerKey];
		if (triggerList == null)
		{
			return false;
		}
		return triggerList.Contains(nextStateId);
	}
    #endregion
	
	#region Action Callback
    public virtual void ShowInstruction(Action action)
    {
        SingletonComponent<TutorialManager>.Instance.ShowInstruction(action.text, InstructionBox.Anchor.Top);
    }

    public virtual void HideInstruction()
    {
        SingletonComponent<TutorialManager>.Instance.HideInstruction();
    }

    public virtual void ShowSubtitle(Action action)
    {
        // Only the exact text "TRUE" in the arg column turns on the skip button.
        bool skipBtnActive = action.arg == "TRUE";
        // OnPopupClose is passed as the close callback, so closing the subtitle sends the Click
        // trigger.
        SingletonComponent<TutorialManager>.Instance.ShowSubtitle(action.text, true, action.mascotAnim, action.mascotFace, action.sfxName, OnPopupClose, true, skipBtnActive, true);
    }

    public IEnumerator DelayShowSubtitle(Action action)
    {
        // Waits 1.5 seconds of scaled time, and only runs when started with StartCoroutine.
        yield return new WaitForSeconds(1.5f);
        ShowSubtitle(action);
    }
    
	public virtual void HideSubtitle()
    {
        SingletonComponent<TutorialManager>.Instance.EndSubtitle();
	}

    protected void DelayTime(Action action)
    {
        float duration = 0f;
        // The arg column holds the delay in seconds. An arg that cannot be parsed starts no timer,
        // so the tutorial waits for some other trigger.
        if (float.TryParse(action.arg, out duration ))
        {
            StartCoroutine(DoDelayTime(duration));
        }
       
    }

    private IEnumerator DoDelayTime(float duration)
    {
        // WaitForSeconds counts scaled time, so a Time.timeScale of zero holds the delay.
        yield return new WaitForSeconds(duration);
        // Uses the same text as TriggerEvent.DelayTimeEnd.
        TryAdvance("delay_time_end");
    }

   
    protected virtual void OnPopupClose()
    {
        TryAdvance(TriggerEvent.Click);
    }
    #endregion
    
    #region Internal classes
    public class Action
    {
        public string	id;           //the id for this action
        public string	text;         //subtitle text
        public string	function;     //the function to be called when this action execute
        public string	triggerKey;   //in which state you can trigger this action
        public string	prevId;       //previous action
        public string	nextId;       //next action

        public string mascotFace;
        public string mascotAnim;
        public string musicName;
        public string sfxName;

        public string arg;
    }

    /// <summary>
    /// Bit flags, so several tutorials can be combined in one value. LastCombat is an alias of
    /// Combat3, and All leaves out Gacha2, Combat4, Pet and the flags after them.
    /// </summary>
    public enum State
    {
        None = 0,
        Combat1 = 1 << 0,
        Gacha = 1 << 1,
        Gacha2 = 1 << 2,
        Inventory = 1 << 3,
        Combat2 = 1 << 4,
        Fusion = 1 << 5,
        Combat3 = 1 << 6,
        Combat4 = 1 << 7,
        AfterEnterName = 1 << 8,
        Pet = 1 << 9,
        Rewards = 1 << 10,
        PreCombat2 = 1 << 11,
        WingDragon = 1 << 12,
        PlayerGiveup = 1 << 13,
        LastCombat = Combat3,
        AllCombats = Combat1 | Combat2 | Combat3,
        All = Combat1 | Gacha | Inventory | Combat2 | Fusion | Combat3 | AfterEnterName,
    }
    #endregion
}
