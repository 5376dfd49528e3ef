/*
 * Picks a loading-screen tip and builds its UI object. Init reads every row of the "Tips"
 * parameter table into a list. A caller may set NextTipCategory before calling GetTipGameObject,
 * which chooses a random tip of that category allowed at the player's level, falling back to
 * GENERIC_TIP. It instantiates the tip's prefab from Resources and points its header and
 * description labels at the tip's localization keys.
 */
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

    /// <summary>
    /// Applies to a single request: GetTipGameObject clears it after use, and an empty value means
    /// the default category.
    /// </summary>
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

    private LoadingTipsManager.TipsData GetRandomTip(string p_tipCategory)
    {
        if (string.IsNullOrEmpty(p_tipCategory))
        {
            p_tipCategory = LoadingTipsManager.TIPS_DEFAULT;
        }
        PlayerData playerData = SingletonComponent<PlayerDataManager>.Instance.GetPlayerData();
        // When there is no player data the level stays 1, so only tips with a starting level of 1
        // or less qualify.
        int level = 1;
        if (playerData != null)
        {
            level = playerData.Level;
        }
        List<LoadingTipsManager.TipsData> candidates = new List<LoadingTipsManager.TipsData>();
        foreach (LoadingTipsManager.TipsData tip in this.m_tipsList)
        {
            // A tip qualifies when its category matches exactly and the player has reached its
            // starting level; a tip with starting level 5 first appears at level 5.
            if (p_tipCategory == tip.category && level >= tip.startingLevel)
            {
                candidates.Add(tip);
            }
        }
        if (candidates.Count < 1)
        {
            // Falls back to the default category once; the recursive call uses GENERIC_TIP, so it
            // cannot recurse again and returns null when even that has no match.
            if (p_tipCategory != LoadingTipsManager.TIPS_DEFAULT)
            {
                return this.GetRandomTip(LoadingTipsManager.TIPS_DEFAULT);
            }
            return null;
        }
        else
        {
            if (candidates.Count == 1)
            {
                return candidates[0];
            }
            // Unity's integer Random.Range excludes the upper bound, so the index always falls
            // inside the list.
            int index = UnityEngine.Random.Range(0, candidates.Count);
            return candidates[index];
        }
    }

    public GameObject GetTipGameObject()
    {
        GameObject tipObject = null;
        LoadingTipsManager.TipsData randomTip = this.GetRandomTip(this.m_nextTipCategory);
        if (randomTip != null)
        {
            // Loaded by prefab name under the tips folder; when no tip, prefab or instance is
            // found, the method returns null.
            GameObject tipPrefab = UnityEngine.Resources.Load(LoadingTipsManager.TIPS_PATH + randomTip.prefabName) as GameObject;
            if (tipPrefab != null)
            {
                tipObject = (UnityEngine.Object.Instantiate(tipPrefab) as GameObject);
                if (tipObject != null)
                {
                    // Each label is set only if the child and its localization component both
                    // exist, so a prefab missing one still returns the object.
                    Transform headerLabel = tipObject.transform.FindChild("LabelTipsHeader");
                    if (headerLabel)
                    {
                        NBUILocalize headerLocalize = headerLabel.GetComponent<NBUILocalize>();
                        if (headerLocalize)
                        {
                            headerLocalize.key = randomTip.locKeyHeader;
                        }
                    }
                    Transform descLabel = tipObject.transform.FindChild("LabelTipsDescription");
                    if (descLabel)
                    {
                        NBUILocalize descLocalize = descLabel.GetComponent<NBUILocalize>();
                        if (descLocalize)
                        {
                            descLocalize.key = randomTip.locKeyDesc;
                        }
                    }
                }
            }
        }
        // Cleared on every call, even when no tip was found, so a category never carries over to
        // the next loading screen.
        this.m_nextTipCategory = string.Empty;
        return tipObject;
    }

    public void Init()
    {
        if (this.m_tipsList == null)
        {
            this.m_tipsList = new List<LoadingTipsManager.TipsData>();
        }
        // The list is cleared first, so calling Init again reloads the table rather than adding
        // duplicate tips. If ParameterManager is missing, the list stays empty and every tip
        // request returns null.
        this.m_tipsList.Clear();
        ParameterManager parameterManager = SingletonComponent<ParameterManager>.Instance;
        if (parameterManager == null)
        {
            Dbg.LogError("Parameter Manager missing", Dbg.NBLogType.COMMON_ERROR);
            return;
        }
        List<string> rowNames = parameterManager.GetRowsNamesFor(this.TIPS_KEY);
        foreach (string rowName in rowNames)
        {
            string category = parameterManager.GetParameter(this.TIPS_KEY, rowName, LoadingTipsManager.TIPS_COL_CAT);
            string prefabName = parameterManager.GetParameter(this.TIPS_KEY, rowName, LoadingTipsManager.TIPS_COL_PREFAB_NAME);
            string locKeyHeader = parameterManager.GetParameter(this.TIPS_KEY, rowName, LoadingTipsManager.TIPS_COL_LOC_KEY_HEADER);
            string locKeyDesc = parameterManager.GetParameter(this.TIPS_KEY, rowName, LoadingTipsManager.TIPS_COL_LOC_KEY_DESC);
            // int.Parse throws if a row's starting level is not an integer, which stops the
            // loading of the remaining rows.
            int startingLevel = int.Parse(parameterManager.GetParameter(this.TIPS_KEY, rowName, LoadingTipsManager.TIPS_COL_START_LEVEL));
            this.m_tipsList.Add(new LoadingTipsManager.TipsData(category, prefabName, locKeyHeader, locKeyDesc, startingLevel));
        }
    }
}
