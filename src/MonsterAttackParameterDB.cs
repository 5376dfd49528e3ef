/*
 * Loads per-animation attack data from a named parameter table once, at construction, and serves
 * it by animation name. Each row becomes one MonsterAttackParameter whose arrays are filled in
 * step, one entry per item in the row's ATTACK_TYPE cell. Types and zones are parsed through
 * MonsterAttack and timings as floats. The ParameterManager singleton is initialised first if it
 * has not loaded its data yet.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class MonsterAttackParameterDB 
{
	private Dictionary<string, MonsterAttackParameter> m_parameters = new Dictionary<string, MonsterAttackParameter>();

	/// <summary>
	/// Returns null for a null name, and null with a warning for a name that has no row, so callers
	/// must check the result.
	/// </summary>
	public MonsterAttackParameter this[string p_animName] {
		get {
			if (p_animName == null) {
				return null;
			}

			MonsterAttackParameter parameter = null;
			if (!m_parameters.TryGetValue(p_animName, out parameter)) {
				Dbg.LogWarn(p_animName + " is not available.", Dbg.NBLogType.COMMON_WARNING);
			}

			return parameter;
		}
	}

	public MonsterAttackParameterDB(string p_dbFile)
	{
		ParameterManager pm = SingletonComponent<ParameterManager>.Instance;
		if (!pm.IsDataInitialized) {
			pm.InitManager();
		}

		NBBinaryFormat database = pm.GetParametersFor(p_dbFile);
		foreach (string key in database.RowsNames) {
			// The item count of ATTACK_TYPE sets the combo length. Every other column is read at
			// indices 0..strCount-1, so every array ends up with strCount entries.
			int strCount = pm.GetNumberItemInCell(p_dbFile, key, "ATTACK_TYPE");

			MonsterAttackParameter parameter = new MonsterAttackParameter();
			List<MonsterAttack.Type> types = new List<MonsterAttack.Type>();
			List<MonsterAttack.Zone> zones = new List<MonsterAttack.Zone>();
			List<float> windupTime = new List<float>();
			List<float> damageTime = new List<float>();
			List<float> windownTime = new List<float>();
			List<float> trackStartTime = new List<float>();
			List<float> trackEndTime = new List<float>();
			List<float> perfectDodgeStartTime = new List<float>();
			List<float> dogdeStartTime = new List<float>();
			List<float> dodgeEndTime = new List<float>();
			List<string> attackPoints = new List<string>();

			float tmp = 0.0f;
			for (int i = 0; i < strCount; i++) {
				string typeStr = pm.GetParameter(p_dbFile, key, "ATTACK_TYPE", i);
				string zoneStr = pm.GetParameter(p_dbFile, key, "DIRECTION", i);

				MonsterAttack.Type type = MonsterAttack.GetTypeFromString(typeStr);
				MonsterAttack.Zone zone = MonsterAttack.GetZoneFromString(zoneStr);

				// An unrecognised type or zone is logged but still stored as None, which keeps the
				// arrays aligned by index.
				if (type == MonsterAttack.Type.None || zone == MonsterAttack.Zone.None) {
					Debug.LogError("Unknown attack Type: " + typeStr + ", Zone: " + zoneStr);
				}

				types.Add(type);
				zones.Add(zone);

				// Invariant culture makes '.' the decimal point whatever the device locale. A cell
				// that fails to parse stores 0 instead of throwing, and the same applies to every
				// timing column below.
				if (float.TryParse(pm.GetParameter(p_dbFile, key, "WIND_UP", i), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tmp)) {
					windupTime.Add(tmp);
				} else {
					windupTime.Add(0.0f);
				}

				if (float.TryParse(pm.GetParameter(p_dbFile, key, "DAMAGE_WINDOW", i), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tmp)) {
					damageTime.Add(tmp);
				} else {
					damageTime.Add(0.0f);
				}

				if (float.TryParse(pm.GetParameter(p_dbFile, key, "WIND_DOWN", i), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tmp)) {
					windownTime.Add(tmp);
				} else {
					windownTime.Add(0.0f);
				}

				//This value is not in DB. Do not delete.
				dogdeStartTime.Add(0.0f);

				if (float.TryParse(pm.GetParameter(p_dbFile, key, "DODGE_WINDOW_END", i), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tmp)) {
					dodgeEndTime.Add(tmp);
				} else {
					dodgeEndTime.Add(0.0f);
				}

				//This value is not in DB. Do not delete.
				perfectDodgeStartTime.Add(dodgeEndTime[i] - DodgeSystem.perfectDodgePeriod);

				if (float.TryParse(pm.GetParameter(p_dbFile, key, "START_TRACK", i), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tmp)) {
					trackStartTime.Add(tmp);
				} else {
					trackStartTime.Add(0.0f);
				}

				if (float.TryParse(pm.GetParameter(p_dbFile, key, "END_TRACK", i), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tmp)) {
					trackEndTime.Add(tmp);
				} else {
					trackEndTime.Add(0.0f);
				}

				attackPoints.Add(pm.GetParameter(p_dbFile, key, "ATTACK_POINT", i));
			}

			parameter.types = types.ToArray();
			parameter.zones = zones.ToArray();
			parameter.windupWindows = windupTime.ToArray();
			parameter.damageWindows = damageTime.ToArray();
			parameter.windownWindows = windownTime.ToArray();
			parameter.perfectDodgeWindowStart = perfectDodgeStartTime.ToArray();
			parameter.dodgeWindowStart = dogdeStartTime.ToArray();
			parameter.dodgeWindowEnd = dodgeEndTime.ToArray();
			parameter.startTrackingWindows = trackStartTime.ToArray();
			parameter.endTrackingWindows = trackEndTime.ToArray();
			parameter.attackPoints = attackPoints.ToArray();
			parameter.comboCount = strCount;

			// Dictionary.Add throws ArgumentException if the same row name appears twice.
			m_parameters.Add(key, parameter);
		}
	}
}
