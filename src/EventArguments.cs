/// <summary>
/// Interfaces for players that equip items and pets, and for equipables that equip onto a player.
/// </summary>
public interface IPlayer
{
	void Equip(ItemDetails p_item);
	
	
	void Equip(Models.PetDetails p_pet);
	
	
	bool IsEquipped(ItemDetails p_item);
	
	
	bool IsEquipped(Models.PetDetails p_pet);
}

public interface IEquipable
{
	void Equip(IPlayer p_player);
	
	
	bool IsEquipped(IPlayer p_player);
}
