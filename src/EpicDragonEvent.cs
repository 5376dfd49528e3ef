/*
 * Messenger event names that the dragon battle logic listens on.
 */
using UnityEngine;

public class EpicDragonEvent
{
    public const string TAKE_OFF = "epicdragon_take_off";
    public const string LANDING = "epicdragon_landing";
    public const string PHASE_CHANGE = "epicdragon_phase_change";
}
