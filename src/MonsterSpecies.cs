/// <summary>
/// Monster kinds; Unknown is -1, Raptor starts at 0, and Max equals 22.
/// </summary>
public enum MonsterSpecies
{
	Unknown = -1,
	
	Raptor = 0,
	WingSerpent,
	Bull,
	Wolf,
	Hydra,
	LandDragon,
	StoneDragon,
	WingChicken,
	Tricep,
	Shark,
	Rhino,
	Lizard,
	MantaRay,
	Dodobo,
	Bobodo,
	Gorilla,
	DinoBird,
	KingApe,
	Bird,
	Alligator,
	Worm,

	EpicDragon,
	Max
}
