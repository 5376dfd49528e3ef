/*
 * Specializes the generic 2D grid to DungeonCell cells bound to DungeonStruct data.
 */
using UnityEngine;

public class DungeonGrid : NBUIGrid2D<DungeonCell, DungeonManager.DungeonStruct>
{
	void Start()
	{
	}
	
	void Update()
	{
	}
};
