/*
 * Plain data holder for a user number and the social points gained.
 */
using UnityEngine;

public class BattleHelpData
{
    public int UserNum;
    public int SocialPointsGained;
}
