/*
 * Two-dimensional grid of AchievementCell rows bound to achievement items.
 */
using UnityEngine;


public class AchievementGrid : NBUIGrid2D<AchievementCell, AchievementManager.AchievementItem>
{
}
