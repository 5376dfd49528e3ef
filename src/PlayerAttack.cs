/*
 * Describes one player attack as a type, a swipe direction, a damage multiplier and animation
 * settings, with static helpers that turn direction names from data into Direction values and
 * compare two directions. Instances are plain data, and CanCritical and DoesMonsterNeedToReact
 * decide behaviour from the attack's type and direction alone.
 */
using UnityEngine;
using System;

public class PlayerAttack
{
    public enum Type
    {
        None = -1,
        Normal,
        Heavy,
        Ripost,
        Repel,
        Super,
        Special,
        PowerMove,
        Skill,
        Max
    }

    public enum Direction
    {
        None = -1,
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft,
        TopLeftToBottomRight,
        TopRightToBottomLeft,
        BottomLeftToTopRight,
        BottomRightToTopLeft,
        Max
    }

    public Type type;
    public Direction direction;
    public float multiplier = 1f;

    public string animation = string.Empty;
    public bool forceCleanHit;
    public bool interuptAnimation;

    public int comboIndex;
    /// <summary>
    /// Eight rows of eight entries, the same count as the real Direction values from TopToBottom to
    /// BottomRightToTopLeft.
    /// </summary>
    public static float[,] blendTimes = { 
        { 0.24f, 0.09f, 0.18f, 0.18f, 0.21f, 0.21f, 0.15f, 0.15f },
        { 0.09f, 0.24f, 0.18f, 0.18f, 0.15f, 0.15f, 0.21f, 0.21f },
        { 0.18f, 0.18f, 0.24f, 0.09f, 0.21f, 0.15f, 0.21f, 0.15f },
        { 0.18f, 0.18f, 0.09f, 0.24f, 0.15f, 0.21f, 0.15f, 0.21f },
        { 0.21f, 0.15f, 0.21f, 0.15f, 0.24f, 0.18f, 0.18f, 0.09f },
        { 0.21f, 0.15f, 0.15f, 0.21f, 0.18f, 0.24f, 0.09f, 0.18f },
        { 0.15f, 0.21f, 0.21f, 0.15f, 0.18f, 0.09f, 0.24f, 0.18f },
        { 0.15f, 0.21f, 0.15f, 0.21f, 0.09f, 0.18f, 0.18f, 0.24f }
    };

    /// <summary>
    /// True for any two different values, including None paired with a real direction; two equal
    /// directions give false.
    /// </summary>
    public static bool IsFigureOfEight(Direction p_dir1, Direction p_dir2)
    {
        return p_dir1 != p_dir2;
    }

    public bool CanCritical()
    {
        return (type == Type.Normal) || (type == Type.Heavy) || (type == Type.PowerMove) || (type == Type.Super);
    }
    
    public bool DoesMonsterNeedToReact()
    {
        return (type == Type.Ripost || type == Type.Super || type == Type.Special) && direction != Direction.None;
    }

    /// <summary>
    /// Matches without regard to case and casts the list index to Direction, so the list order must
    /// stay in step with the enum: "lefttoright" matches index 2, giving LeftToRight. Unknown or
    /// null text gives None.
    /// </summary>
    public static Direction GetDirectionFromString(string p_string)
    {
        string[] directionStringList = { "TopToBottom", "BottomToTop", "LeftToRight", "RightToLeft", 
									"TopLeftToBottomRight", "TopRightToBottomLeft", "BottomLeftToTopRight", "BottomRightToTopLeft" };

        for (int i = 0; i < directionStringList.Length; ++i)
        {
            if (string.Compare(directionStringList[i], p_string, true) == 0)
            {
                return (Direction)i;
            }
        }
        return Direction.None;
    }

    public override string ToString()
    {
        return string.Format("[PlayerAttack Type={0}, Direction={1}, Multiplier={2}, Force Clean Hit={3}, Animation={4}]",
                            type, direction, multiplier, forceCleanHit, animation);
    }
}
