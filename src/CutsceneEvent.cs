/*
 * Describes one timed action on a named actor in a cutscene timeline, and is serializable so it
 * can be stored as data. CompareTo lets a list of events be sorted into play order.
 */
using System;
using UnityEngine;

[Serializable]
public class CutsceneEvent : IComparable
{
	public enum Action
	{
		Acitvate = 0,
		Deacitvate,
		PlayAnim,
		PlayParticle,
		StopParticle,
		SetPos,
		SetOrient
	}

	public float time;
	public string actor = string.Empty;
	public Action action = Action.Deacitvate;
	public string stringParam = string.Empty;
	public Vector3 vectorParam = Vector3.zero;
	public Quaternion quaternionParam = Quaternion.identity;

	/// <summary>
	/// Display labels indexed by Action value: seven entries in the same order as the enum.
	/// </summary>
	public static string[] actionList =
	{"Activate","Deactivate","Play Animation","Play Particle Effect","Stop Particle Effect","Set Position","Set Orientation"};

	public int CompareTo(object obj)
	{
		// obj must be a CutsceneEvent; any other type throws on the cast, and null throws on
		// other.time.
		CutsceneEvent other = (CutsceneEvent)obj;
		if (time < other.time)
		{
			return -1;	
		}
		else if(time == other.time)
		{
			if (action == other.action)
			{
				return 0; // same time, same action
			}

			// At the same time, deactivation sorts before activation.
			if (action == Action.Deacitvate || (action == Action.Acitvate && other.action != Action.Deacitvate))
			{
				return -1;
			}
			else if (other.action == Action.Acitvate || other.action == Action.Deacitvate)
			{
				return 1;
			}

			// Resulting order at equal time: Deactivate, then Activate, then all other actions,
			// which compare equal to each other.
			return 0; // same time, not same action, but not within activate/deactivate
		}
		else
		{
			return 1;
		}
	}
}
