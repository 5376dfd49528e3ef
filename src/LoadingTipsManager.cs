using System;
using System.Collections.Generic;
using UnityEngine;

public class LoadingTipsManager : SingletonComponent<LoadingTipsManager>
{
    private class TipsData
    {
        public string category = string.Empty;

        public string prefabName = string.Empty;

        public string locKeyHeader = string.Empty;

        public string locKeyDesc = string.Empty;

        public int startingLevel = 1;

        public TipsData(string p_cat, string p_prefab, string p_locKeyHeader, string p_locKeyDesc, int p_startingLevel)
        {
            this.category = p_cat;
            this.prefabName = p_prefab;
            this.locKeyDesc = p_locKeyDesc;
            this.locKeyHeader = p_locKeyHeader;
            this.startingLevel = p_startingLevel;
        }
    }

    private const string TIPS_PATH = "UI/Prefabs/POPUPS/LOADING/";

    private const string TIPS_COL_ID = "TIP_ID";

    private const string TIPS_COL_CAT = "TIP_TYPE";

    private const string TIPS_COL_START_LEVEL = "STARTING_LEVEL";

    private const string TIPS_COL_PREFAB_NAME = "PREFAB_NAME";

    private const string TIPS_COL_LOC_KEY_HEADER = "LOCALIZATION_KEY_HEADER";

    private const string TIPS_COL_LOC_KEY_DESC = "LOCALIZATION_KEY_DESC";

    private const string TIPS_DEFAULT = "GENERIC_TIP";

    private List<LoadingTipsManager.TipsData> m_tipsList = new List<LoadingTipsManager.TipsData>();

    private string TIPS_KEY = "Tips";

    private string m_nextTipCategory = string.Empty;

    public string NextTipCategory
    {
        get
        {
            return this.m_nextTipCategory;
        }
        set
        {
            this.m_nextTipCategory = value;
        }
    }

    /// <summary>
    /// Picks uniformly from tips in the category that the player's level has unlocked. An empty
    /// category means the generic one. With no match it retries once with the generic category, and
    /// returns null if that is empty too.
    /// </summary>
    private LoadingTipsManager.TipsData GetRandomTip(string p_tipCategory)
    {
        if (string.IsNullOrEmpty(p_tipCategory))
        {
            p_tipCategory = LoadingTipsManager.TIPS_DEFAULT;
        }
        PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        // With no player data, only tips whose starting level is 1 or lower qualify.
        int level = 1;
        if (playerData != null)
        {
            level = playerData.Level;
        }
        List<LoadingTipsManager.TipsData> list = new List<LoadingTipsManager.TipsData>();
        foreach (LoadingTipsManager.TipsData current in this.m_tipsList)
        {
            if (p_tipCategory == current.category && level >= current.startingLevel)
            {
                list.Add(current);
            }
        }
        if (list.Count < 1)
        {
            if (p_tipCategory != LoadingTipsManager.TIPS_DEFAULT)
            {
                return this.GetRandomTip(LoadingTipsManager.TIPS_DEFAULT);
            }
            return null;
        }
        else
        {
            if (list.Count == 1)
            {
                return list[0];
            }
            // Random.Range with int bounds excludes the upper bound, so every index 0..Count-1 can
            // be chosen.
            int index = UnityEngine.Random.Range(0, list.Count);
            return list[index];
        }
    }

    /// <summary>
    /// Returns a new instance of the tip's prefab with its header and description localization keys
    /// set, or null when no tip or prefab is found. The category always resets to generic
    /// afterwards, so each category request applies to one call only.
    /// </summary>
    public GameObject GetTipGameObject()
    {
        GameObject gameObject = null;
        LoadingTipsManager.TipsData randomTip = this.GetRandomTip(this.m_nextTipCategory);
        if (randomTip != null)
        {
            GameObject gameObject2 = UnityEngine.Resources.Load(LoadingTipsManager.TIPS_PATH + randomTip.prefabName) as GameObject;
            if (gameObject2 != null)
            {
                gameObject = (UnityEngine.Object.Instantiate(gameObject2) as GameObject);
                if (gameObject != null)
                {
                    // Missing label children or localize components are skipped, leaving the
                    // prefab's own keys in place.
                    Transform transform = gameObject.transform.FindChild("LabelTipsHeader");
                    if (transform)
                    {
                        NBUILocalize component = transform.GetComponent<NBUILocalize>();
                        if (component)
                        {
                            component.key = randomTip.locKeyHeader;
                        }
                    }
                    Transform transform2 = gameObject.transform.FindChild("LabelTipsDescription");
                    if (transform2)
                    {
                        NBUILocalize component2 = transform2.GetComponent<NBUILocalize>();
                        if (component2)
                        {
                            component2.key = randomTip.locKeyDesc;
                        }
                    }
                }
            }
        }
        this.m_nextTipCategory = string.Empty;
        return gameObject;
    }

    /// <summary>
    /// Rebuilds the tip list from the "Tips" parameter table; if ParameterManager is missing, the
    /// list stays empty rather than null.
    /// </summary>
    public void Init()
    {
        if (this.m_tipsList == null)
        {
            this.m_tipsList = new List<LoadingTipsManager.TipsData>();
        }
        this.m_tipsList.Clear();
        ParameterManager instance = SingletonComponent<ParameterManager>.Instance;
        if (instance == null)
        {
            Dbg.LogError("Parameter Manager missing", Dbg.NBLogType.COMMON_ERROR);
            return;
        }
        List<string> rowsNamesFor = instance.GetRowsNamesFor(this.TIPS_KEY);
        foreach (string current in rowsNamesFor)
        {
            string parameter = instance.GetParameter(this.TIPS_KEY, current, LoadingTipsManager.TIPS_COL_CAT);
            string parameter2 = instance.GetParameter(this.TIPS_KEY, current, LoadingTipsManager.TIPS_COL_PREFAB_NAME);
            string parameter3 = instance.GetParameter(this.TIPS_KEY, current, LoadingTipsManager.TIPS_COL_LOC_KEY_HEADER);
            string parameter4 = instance.GetParameter(this.TIPS_KEY, current, LoadingTipsManager.TIPS_COL_LOC_KEY_DESC);
            // int.Parse throws on a missing or non-numeric starting level, which stops loading at
            // that row with earlier rows already added.
            int startingLevel = int.Parse(instance.GetParameter(this.TIPS_KEY, current, LoadingTipsManager.TIPS_COL_START_LEVEL));
            this.m_tipsList.Add(new LoadingTipsManager.TipsData(parameter, parameter2, parameter3, parameter4, startingLevel));
        }
    }
}
