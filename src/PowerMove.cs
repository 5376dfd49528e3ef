/*
 * Static tables for power moves. The parallel arrays commands, moves, dmgMultipliers, staminaCosts
 * and attackDirections are indexed by MoveEnum, and GetMoveEnum maps an animation name back to
 * that index.
 */
using System;

/// <summary>
/// Power move. 
/// Represents commands for powermoves, actual powermove names, attack direction etc.
/// </summary>
public class PowerMove
{	
	public enum MoveEnum
	{
		None = -1,
		EagleClaw,
		PhoenixTalon,
		ViperStrike,
        Max
	}
	
	public enum Action
	{
        None = -1,
        DodgeLeft = 0,        
		DodgeRight,
		Block,
        SlashRight,
        SlashLeft,
        SlashDown,
        SlashUp,
        SlashUpRight,
        SlashUpLeft,
        SlashDownRight,
        SlashDownLeft
	}

	/// <summary>
	/// Each row is the three-action input sequence for the MoveEnum value at the same index; every
	/// parallel array needs one entry per move.
	/// </summary>
	public static readonly Action[][] commands = new Action[][]{
            new Action[]{Action.DodgeLeft, Action.DodgeLeft, Action.SlashUpRight},
            new Action[]{Action.Block, Action.Block, Action.SlashUp},
            new Action[]{Action.DodgeRight, Action.DodgeRight, Action.SlashDown},
	        };

	public static readonly string[] moves = new string[]{
			"Att_Special_01",
			"Att_Special_02",
			"Att_Special_03",
	};
	
	public static readonly float[] dmgMultipliers = new float[]{
			0.5f,
			1.5f,
			0.19f,
	};
	
	// Stamina cost per power move
	public static readonly float[] staminaCosts = new float[]{
			0.35f,
			0.61f,
			0.35f,
	};
	
	public static readonly PlayerAttack.Direction[] attackDirections = new PlayerAttack.Direction[]{
			PlayerAttack.Direction.BottomRightToTopLeft,
			PlayerAttack.Direction.BottomToTop,
			PlayerAttack.Direction.BottomToTop,
	};
	
    /// <summary>
    /// Converts player attack direction to power move direction
    /// </summary>
    public static PowerMove.Action GetActionFromDirection(PlayerAttack.Direction p_dir)
    {
        // The table is indexed by the direction's integer value, so its order must match
        // PlayerAttack.Direction's order.
        PowerMove.Action[] mapping = new PowerMove.Action[] {
                  PowerMove.Action.SlashDown,
                  PowerMove.Action.SlashUp,
                  PowerMove.Action.SlashRight,
                  PowerMove.Action.SlashLeft,

                  PowerMove.Action.SlashDownRight,
                  PowerMove.Action.SlashDownLeft,
                  PowerMove.Action.SlashUpRight,
                  PowerMove.Action.SlashUpLeft
        };
        return mapping[(int)p_dir];
    }

	// gets power move enum based on animation name
	public static PowerMove.MoveEnum GetMoveEnum(string p_anim)
	{
		// Example: "Att_Special_02" is at index 1 and gives PhoenixTalon; any name not in moves
		// gives None.
		int index = Array.IndexOf(PowerMove.moves, p_anim);
		if (index >= 0)
			return (PowerMove.MoveEnum)index;

		else return PowerMove.MoveEnum.None;
	}
}
