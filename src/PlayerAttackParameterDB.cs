/*
 * Loads the player attack parameter sheet once, when the singleton is built, into a dictionary of
 * per-animation attack data keyed by row name. For each row, the number of items in the DIRECTION
 * cell sets how many combo steps are read. Each step gets a direction, a damage window and a
 * wind-down value at the same index, and COMBO_END gives one value for the whole row. Lookups go
 * through the indexer, which logs a warning for unknown names, and GetNumCombo counts the steps of
 * a row.
 */
using System.Collections.Generic;
using System.Globalization;

public class PlayerAttackParameter
{
    /// <summary>
    /// The three arrays run in parallel: index i of each describes the same combo step.
    /// </summary>
    public PlayerAttack.Direction[] directions { get; private set; }
    public float[] damageWindows { get; private set; }
    public float[] windownWindows { get; private set; }
    public float attackEnd { get; private set; }

    public PlayerAttackParameter(PlayerAttack.Direction[] p_directions, float[] p_damageWindows, float[] p_windownWindows, float p_attackEnd)
    {
        this.directions = p_directions;
        this.damageWindows = p_damageWindows;
        this.windownWindows = p_windownWindows;
        this.attackEnd = p_attackEnd;
    }
}

public class PlayerAttackParameterDB : Singleton<PlayerAttackParameterDB>
{
    public const string PARAMETER_FILE = "MaleAttack";
    public const string DAMAGE_WINDOW = "DAMAGE_WINDOW";
    public const string WIND_DOWN = "WIND_DOWN";
    public const string ATTACK_END = "COMBO_END";
    public const string DIRECTION = "DIRECTION";

    /// <summary>
    /// Makes sure the parameter manager has loaded its data before the sheet is read. m_parameters
    /// is filled here although it is declared below, because its initializer runs before this body.
    /// </summary>
    private PlayerAttackParameterDB()
    {
        ParameterManager manager = SingletonComponent<ParameterManager>.Instance;
        if (manager.IsDataInitialized == false)
            manager.InitManager();
        NBBinaryFormat parameterSheetData = manager.GetParametersFor(PARAMETER_FILE);
        foreach (string rowName in parameterSheetData.RowsNames)
        {
            int numItemDirection = manager.GetNumberItemInCell(PARAMETER_FILE, rowName, DIRECTION);

            List<PlayerAttack.Direction> directionList = new List<PlayerAttack.Direction>();
            List<float> damageWindowsList = new List<float>();
            List<float> windowWindowsList = new List<float>();
            float attackEnd = 0f;

            float tempFloat = 0f;

            for (int i = 0; i < numItemDirection; ++i)
            {
                string directionString = manager.GetParameter(PARAMETER_FILE, rowName, DIRECTION, i);
                PlayerAttack.Direction direction = PlayerAttack.GetDirectionFromString(directionString);
                directionList.Add(direction);

                {
                    // A missing or unparseable value becomes 0, which keeps this list the same
                    // length as directionList: for a row with three directions whose damage
                    // windows are "0.1", "0.2" and blank, the list is 0.1, 0.2, 0.
                    if (float.TryParse(manager.GetParameter(PARAMETER_FILE, rowName, DAMAGE_WINDOW, i), NumberStyles.Float, CultureInfo.InvariantCulture, out tempFloat))
                    {
                      damageWindowsList.Add(tempFloat);   
                    }
                    else
                    {
                        damageWindowsList.Add(0f);
                    }
                }

                {
                    if (float.TryParse(manager.GetParameter(PARAMETER_FILE, rowName, WIND_DOWN, i), NumberStyles.Float, CultureInfo.InvariantCulture, out tempFloat))
                    {
                        windowWindowsList.Add(tempFloat);
                    }
                    else
                    {
                        windowWindowsList.Add(0f);
                    }
                }

            }

            // If parsing fails, TryParse sets attackEnd to 0.
            float.TryParse(manager.GetParameter(PARAMETER_FILE, rowName, ATTACK_END), NumberStyles.Float, CultureInfo.InvariantCulture, out attackEnd);
            PlayerAttackParameter parameter = new PlayerAttackParameter(directionList.ToArray(),
                                                            damageWindowsList.ToArray(), windowWindowsList.ToArray(), attackEnd);
            // Dictionary.Add throws if two rows share a name.
            m_parameters.Add(rowName, parameter);
        }
    }

    public int GetNumCombo(string p_animName)
    {
        PlayerAttackParameter parameter = this[p_animName];
        if (parameter == null)
            return 0;
        // Equals the number of directions read for that row; 0 when the name is null or unknown.
        return parameter.damageWindows.Length;
    }

    public PlayerAttackParameter this[string p_animName]
    {
        get
        {
            if (p_animName == null)
                return null;

            PlayerAttackParameter parameter = null;
            if (!m_parameters.TryGetValue(p_animName, out parameter))
            {
                Dbg.LogWarn(p_animName + " is not available.", Dbg.NBLogType.COMMON_WARNING);
            }
            return parameter;

        }
    }

    private Dictionary<string, PlayerAttackParameter> m_parameters = new Dictionary<string, PlayerAttackParameter>();
}
