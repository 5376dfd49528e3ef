/*
 * Singleton registry of monster combat behaviors and of the behavior switches triggered per
 * monster class and level. The constructor reads every row of the Behavior table into a dictionary
 * keyed by row name. GetBehavior looks up one entry, and GetTriggers builds a sorted trigger list
 * from the CombatBehaviour table.
 */
using System.Collections.Generic;

public class MonsterBehaviorDB : Singleton<MonsterBehaviorDB>
{
	private Dictionary<string, MonsterBehavior> m_behaviors;
	private string m_behaviorDbKey = "Behavior";
	private string m_triggerDbKey = "CombatBehaviour";
	private string m_triggersColumn = "HP_TRIGGERS";
	private string m_behaviorsColumn = "BEHAVIOUR_SET";
	
	#region constructor - destructor - start
	protected MonsterBehaviorDB()
	{
		ParameterManager pm = SingletonComponent<ParameterManager>.Instance;
		if (pm == null) return;

		NBBinaryFormat database = pm.GetParametersFor(m_behaviorDbKey);
		int strCount = database.RowsCount;

		string[] behaviorNames = database.RowsNames.ToArray();

		m_behaviors = new Dictionary<string,MonsterBehavior>();
		for (int i = 0; i < strCount; i++) {
			MonsterBehavior behavior = new MonsterBehavior();
			behavior.name = behaviorNames[i];
			Dbg.Log("Adding behavior: " + behavior.name);
			behavior.comboCount = database.GetDataGeneric<int>(behaviorNames[i], "Combo_Count");
			// A flag is set only when the cell is exactly "TRUE", so "true" reads as false.
			behavior.hasAdvanceAttack = (database.GetData(behaviorNames[i], "Advanced") == "TRUE");
			behavior.hasSpecialAttack = (database.GetData(behaviorNames[i], "Special") == "TRUE");
			m_behaviors.Add(behavior.name, behavior);
		}
	}
	#endregion

	public MonsterBehavior GetBehavior(string p_name)
	{
		MonsterBehavior output = null;
		if (m_behaviors.ContainsKey(p_name)) {
			output = m_behaviors[p_name];
		} else {
			UnityEngine.Debug.LogError("Invalid behavior: " + p_name);
		}

		return output;
	}

	public MonsterBehavior.Trigger[] GetTriggers(int p_level, bool p_isBoss)
	{
		// Cell names take the form "Boss_<level>" or "Trash_<level>"; level 3 of a boss reads row
		// Boss_3.
		string cellName = (p_isBoss)? "Boss" : "Trash";
		cellName += "_" + p_level;
		
		Dbg.Log("Retreiving behavior triggers of '" + cellName + "'");
		ParameterManager pm = SingletonComponent<ParameterManager>.Instance;
		int strCount = pm.GetNumberItemInCell(m_triggerDbKey, cellName, m_triggersColumn);
		Dbg.Log("Number of Triggers : " + strCount + " : " + m_triggerDbKey + " " + cellName + " " + m_triggersColumn);
		MonsterBehavior.Trigger[] output = new MonsterBehavior.Trigger[strCount];

		for (int i = 0; i < strCount; i++) {
			// HP_TRIGGERS and BEHAVIOUR_SET are parallel lists in one row, so threshold i goes
			// with behavior i. float.Parse throws on a malformed threshold rather than defaulting.
			float parameter = float.Parse(pm.GetParameter(m_triggerDbKey, cellName,
			                                              m_triggersColumn, i), System.Globalization.CultureInfo.InvariantCulture);
			string behavior = pm.GetParameter(m_triggerDbKey, cellName, m_behaviorsColumn, i);
			
			output[i] = new MonsterBehavior.Trigger(parameter, behavior);
		}

		// Sorts ascending through Trigger.CompareTo, so thresholds 0.5, 0.2, 0.8 come back as 0.2,
		// 0.5, 0.8.
		System.Array.Sort(output);
		return output;
	}
}
