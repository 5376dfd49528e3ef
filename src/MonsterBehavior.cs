/// <summary>
/// Holds a named combat behavior's combo count and its advanced and special attack flags. The
/// nested Trigger pairs a numeric threshold with a behavior name and compares by threshold, so a
/// Trigger array sorts ascending; comparing with a non-Trigger throws.
/// </summary>
public class MonsterBehavior
{
	public class Trigger : System.IComparable
	{
		public float parameter;
		public string behavior = string.Empty;
		
		public Trigger() {}

		public Trigger(float p_parameter, string p_behavior) {
			this.parameter = p_parameter;
			this.behavior = p_behavior;
		}

		public override string ToString() {
			return string.Format("[Trigger Param: "+parameter+", Behavior: "+behavior+"]");
		}

		public int CompareTo(object obj) {
			if (this.parameter < ((Trigger)obj).parameter) {
				return -1;
			} else if (this.parameter == ((Trigger)obj).parameter) {
				return 0;
			} else {
				return 1;
			}
		}
	}
	
	public string name {
		set;
		get;
	}

	public int comboCount {
		set;
		get;
	}

	public bool hasAdvanceAttack {
		set;
		get;
	}

	public bool hasSpecialAttack {
		set;
		get;
	}
}
