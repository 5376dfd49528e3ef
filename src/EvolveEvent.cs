/*
 * Holds the data for one evolve event: its type, the cells and item details involved, and a
 * regenerate flag.
 */
using System.Collections.Generic;
using UnityEngine;


public class EvolveEvent
{
	public EvolveEventType type;
	public InventoryCell baseCell;
	public List<InventoryCell> otherCells;

	public ItemDetails itemDetails;
	public ItemDetails resultItem;
	public List<ItemDetails> otherDetails;

	public bool regenerateCharacter;
}
