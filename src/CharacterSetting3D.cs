/*
 * Holds the colours and camera of a 3D character setup and reparents objects onto named child
 * nodes. The colour accessors only return serialized values. AttachObject moves an object under a
 * named node with zero local position and identity rotation, and AttachCamera applies this to the
 * serialized camera.
 */
using UnityEngine;


public class CharacterSetting3D : MonoBehaviour{
	
	[SerializeField] private Camera m_camera;
	
	[SerializeField] private Color m_mainDisabledColor = Color.white;
	[SerializeField] private Color m_flashDisabledColor = Color.white;
	[SerializeField] private Color m_ambientDisabledColor = Color.white;
	[SerializeField] private Color m_ambientLight = Color.white;
	
	public Color GetMainDisableColor(){ return m_mainDisabledColor; }
	public Color GetFlashDisableColor(){ return m_flashDisabledColor; }
	public Color GetAmbientDisableColor(){ return m_ambientDisabledColor; }
	public Color AmbientLight{ get { return m_ambientLight; } }
	
	public void AttachCamera(string p_nodeName){
		AttachObject(m_camera.gameObject, p_nodeName);
	}
	
	public void AttachObject(GameObject p_object, string p_nodeName){
		// A null object, an empty name or a name with no matching child leaves the object where it
		// was.
		if(null == p_object || string.IsNullOrEmpty(p_nodeName)){
			return;
		}
		
		// Find takes a child name or a slash-separated path below this transform.
		Transform node = transform.Find(p_nodeName);
		if(node != null){
			p_object.transform.parent = node;
			p_object.transform.localPosition = Vector3.zero;
			p_object.transform.localRotation = Quaternion.identity;
		}
	}
}
