using UnityEngine;

public class CamPath : MonoBehaviour 
{
	/// <summary>
	/// Name of the camera path to follow
	/// </summary>
	public string pathName;
	
	/// <summary>
	/// The time taken
	/// </summary>
	public float timeTaken;
	
	/// <summary>
	/// Delaying before the camera moves to the path
	/// </summary>
	public float timeDelay;
	
	/// <summary>
	/// or use more advance motion per node.
	/// </summary>
	public iTween.EaseType easeType = iTween.EaseType.linear;
	
	/// <summary>
	/// Move to the path right after Start
	/// </summary>
	public bool playOnStart = false;
	
	private iTweenPath m_iTweenPath = null;
	private System.Collections.Generic.List<Vector3> m_nodes = null;
	
	/// <summary>
	/// Initialization
	/// </summary>
	private void Awake() 
	{
		m_iTweenPath = gameObject.GetComponentInChildren<iTweenPath>();
		m_nodes = new System.Collections.Generic.List<Vector3>();
		// The nodes are copied so Move always transforms from the untouched originals, not from
		// its own earlier output.
		foreach(Vector3 p in m_iTweenPath.nodes)
		{
			m_nodes.Add(p);
		}
	}
	
	/// <summary>
	/// Auto move on start.
	/// For use with debug
	/// </summary>
	/// <returns></returns>
	private System.Collections.IEnumerator Start()
	{
		if( playOnStart )
		{
			// Waiting for the end of frame means Move runs after this frame's other Start calls.
			yield return new WaitForEndOfFrame();
			Move();
		}
	}

	/// <summary>
	/// Move the attached camera.
	/// </summary>
	public void Move()
	{
		for(int i=0; i<m_iTweenPath.nodes.Count; i++)
		{
			// Going through transform.root makes the path follow the root's current placement.
			m_iTweenPath.nodes[i] = transform.root.TransformPoint(m_nodes[i]);
		}
		
		transform.position = m_iTweenPath.nodes[0];
		
		iTween.MoveTo(
			gameObject, 
			iTween.Hash(
				"path", 
				iTweenPath.GetPath(pathName),
				"time", 
				timeTaken, 
				"delay", 
				timeDelay, 
				"easetype", easeType
				)
			);
	}
}
