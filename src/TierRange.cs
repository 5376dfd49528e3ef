using UnityEngine;

//! Class to hold level ranges as part of ScenarioData
public class TierRange
{
  //! Level range start of boss
  public readonly int BaseLevelStart = 1;

  //! Level range end of boss
  public readonly int BaseLevelEnd = 1;

  //! Allowed range for addition to base level
  public readonly int LevelRange = 1;

  //! Default constructor
  private TierRange() { }

  //!	Constructor with param
  public TierRange(int _bLvlStart, int _bLvlEnd, int _dLvlEnd)
  {
    // Values are stored unchecked, so BaseLevelStart may exceed BaseLevelEnd and LevelRange may be
    // zero or negative.
    BaseLevelStart = _bLvlStart;
    BaseLevelEnd = _bLvlEnd;
    LevelRange = _dLvlEnd;
  }

  /* Static */
  public static TierRange DEFAULT_TIER_RANGE = new TierRange();

  /// <summary>
  /// TIER_MIN and TIER_MAX are mutable statics, so IsValidTier follows any change to them at
  /// runtime. The bounds are inclusive: tiers 1 through 5 are valid.
  /// </summary>
  public static int TIER_MIN = 1;
  public static int TIER_MAX = 5;

  public static bool IsValidTier(int p_tier)
  {
    return (p_tier >= TIER_MIN) && (p_tier <= TIER_MAX);
  }

  override public string ToString()
  {
    return string.Format("[TierRange] BaseLevelStart:{0}, BaseLevelEnd:{1}, LevelRange:{2}", 
                        BaseLevelStart, BaseLevelEnd, LevelRange);
  }
}
