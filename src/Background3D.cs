/*
 * Pet-hunting background that starts or stops its ground and sky UV scrolling together and logs
 * when it is enabled or disabled.
 */
using UnityEngine;


public class Background3D : MonoBehaviour{
	
	[SerializeField] private AnimatedUVs m_groundAnimUv;
	[SerializeField] private AnimatedUVs m_skyAnimUv;
	
	void Awake(){

	}
	
	void OnEnable(){
		Dbg.Log("[Info] Pet hunting background " + gameObject.name + " enabled");
	}
		
	void OnDisable(){
		Dbg.Log("[Info] Pet hunting background disabled");
	}

	void Start () {

	}

	/// <summary>
	/// Either animator may be unassigned; a null one is skipped.
	/// </summary>
	public void EnableRolling(bool p_enable){
		if(m_groundAnimUv!=null){
			m_groundAnimUv.enabled = p_enable;
		}
		if(m_skyAnimUv!=null){
			m_skyAnimUv.enabled = p_enable;
		}
	}
}
