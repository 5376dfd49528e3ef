/*
 * Equipment menu panel; Start and Update are empty.
 */
using UnityEngine;


public class EquipmentPanel : NBUIMenuPanel
{
	void Start()
	{
	}
	
	
	void Update()
	{
	}
}
