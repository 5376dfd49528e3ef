/*
 * Holds the Hydra's current difficulty tier, which UpdateBehavior sets from health.
 */
using UnityEngine;

public partial class HydraAI : AIController
{
	public enum Mode
	{
		Normal,
		Agressive,
		Brutal,
		Extreme
	}
	
	Mode m_mode;
	
	public Mode mode {
		get {
			return m_mode;
		}
		set {
			m_mode = value;
		}
	}
}
