/*
 * Binds the generic 2D grid to DungeonAreaCell cells holding DungeonManager.CityStruct data.
 */
using UnityEngine;

public class DungeonAreaGrid : NBUIGrid2D<DungeonAreaCell, DungeonManager.CityStruct>
{
}
