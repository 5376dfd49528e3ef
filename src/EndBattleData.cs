/*
 * Holds the results at the end of a battle: score, rewards, rank, battle counts, levels and a list
 * of server inventory items.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndBattleData {
	public int score = 0;
	public int igc = 0;
	public int exp = 0;
	public float scorePerc = 0;
	public string rank = string.Empty;
	public int numBattle = 1;
	public int totalNumBattle = 0;
	public int monsterLevel = 0;
	public int playerLevel = 0;
	public List<Models.ServerInventoryItem> items = new List<Models.ServerInventoryItem> ();
}
