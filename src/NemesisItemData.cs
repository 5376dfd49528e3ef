/*
 * Plain data record for a nemesis item: name, tier defaulting to 1, enemy names, damage boost and
 * reduction, and an event-only flag.
 */
using UnityEngine;

public class NemesisItemData 
{
    public string           name = string.Empty;
    public int              tier = 1;
    public string[]         enemies;
    public float            damageBoost;
    public float            damageReduction;
	public bool				eventOnly;
}
