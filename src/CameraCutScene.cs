/*
 * Plays the cameras in m_cameraSequence one after another through their legacy Animation
 * components, showing only the active one. Start calls PlaySequence, which plays entry 0. Update
 * then polls the current camera's animation and moves to the next entry when it stops. After the
 * last entry it disables that camera and sets IsSequenceEnded. The remaining methods fill, list,
 * clear or log m_cameras and m_cameraSequence, and toggle which camera is enabled.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class CameraCutScene : MonoBehaviour
{
	
	private bool m_playSequence;
	/// <summary>
	/// One past the 0-based index of the camera now playing, so m_cameraIndex - 1 is the current
	/// entry; PlayCameraAnim keeps it in step.
	/// </summary>
	private int m_cameraIndex = 1 ;
	private bool m_sequenceEnded ;
	
	public bool IsSequenceEnded
	{
		get{ return m_sequenceEnded ; }	
	}
	//select the camera to see through
	public UnityEngine.Camera[] m_cameras;
	public UnityEngine.Camera[] m_cameraSequence;
	public UnityEngine.Camera m_currentCamera ;
	
	public Camera[] Sequence
	{
		get{ return m_cameraSequence ;}
		set{ m_cameraSequence = value ;}
	}
	
	void Start( ) 
	{
		PlaySequence( );
	}
	
	void Update ()
	{
		// Example with three cameras: entry 0 plays with index 1; when its clip stops, entry 1
		// plays (index 2), then entry 2 (index 3); once index equals Length and that clip has
		// stopped, the sequence ends.
		if( m_playSequence && ( m_cameraIndex >= 1 ) && ( m_cameraIndex <= m_cameraSequence.Length ) ) 
		{
			if( !m_cameraSequence[ m_cameraIndex - 1 ].animation.isPlaying && ( m_cameraIndex <= m_cameraSequence.Length - 1 ) ) 
			{
				PlayCameraAnim( m_cameraIndex );
			}
			
			if( ( m_cameraIndex == m_cameraSequence.Length ) && ( m_cameraSequence[ m_cameraIndex - 1 ].animation.isPlaying == false ) ) 
			{
				m_cameraSequence[ m_cameraIndex - 1 ].enabled = false ;
				Dbg.Log("Camera Sequence Just ended." , Dbg.NBLogType.COMMON_LOG) ;
				m_playSequence = false ;

				m_sequenceEnded = true ;
			}
		}	
	}
	
	public void SelectCamera( int p_index )
	{	
		if( m_cameras == null ) return ;
		
		// Only indices 1 to Length - 1 pass; selection then goes by name, so every camera sharing
		// that name is enabled.
		if( ( p_index > 0 ) && ( p_index < m_cameras.Length ) ) 
		{
			SelectCamera( m_cameras[ p_index ].name ) ;
		}
	}
	
	public void SelectCamera( string p_cameraName )
	{	
		if( m_cameras == null ) return ;
		
		// Every camera is disabled first, so a name that matches none leaves all of them off.
		for( int i = 0 ; i < m_cameras.Length ; i ++ ) 
		{
			m_cameras[ i ].enabled = false ;		
			if( m_cameras[ i ].name == p_cameraName )
				m_cameras[ i ].enabled = true ;
		}
	}
	
	public string[] SearchCameras( )
	{
		// Replaces m_cameras, which SelectCamera and EnableAllCameras read; the returned names
		// keep the same order as m_cameras.
		m_cameras = Camera.allCameras ;
		
		List< string > tmpListName = new List<string>( ) ;
		
		for( int i = 0 ; i < m_cameras.Length ; i++ )
		{
			tmpListName.Add( m_cameras[ i ].name ) ;	
		}
		
		string[] tmpCamerasName = tmpListName.ToArray( ) ;
		
		
		string tmpDebugText = "Camera Found : \n";
		for( int i = 0 ; i < tmpCamerasName.Length ; i++ )
		{
			tmpDebugText += m_cameras[ i ].name + "\n" ;	
		}
		
		Dbg.Log(tmpDebugText,Dbg.NBLogType.COMMON_LOG);
		
		return tmpCamerasName ;
	}
	
	/// <summary>
	/// Erases the captured sequence.
	/// </summary>
	public void EraseSequence( )
	{
		if( m_cameraSequence != null )
		{
			for( int i = 0 ; i < m_cameraSequence.Length  ; i++ )
			{
				// Entries become null but the array keeps its length; PlaySequence refuses to
				// start while entry 0 is null, and PrintSequence skips null entries.
				m_cameraSequence[ i ] = null ;
			}
		}
	}
	
	/// <summary>
	/// Enables All cameras, for the user to select the next camera in the sequence
	/// </summary>
	public void EnableAllCameras( )
	{
		string tmpDebugText = "Cameras Enabled :\n" ;
		
		// m_cameras must already be filled, for example by SearchCameras.
		for( int i = 0 ; i < m_cameras.Length ;  i++ )
		{
			m_cameras[ i ].enabled = true ;
			
			tmpDebugText += m_cameras[ i ].name + "\n";
		}
		
		Dbg.Log(tmpDebugText,Dbg.NBLogType.COMMON_LOG);
	}
	
	public void PrintSequence( )
	{
		string tmpTextToPrint = string.Empty ;
		
		tmpTextToPrint += "Camera Sequence :\n" ;
		
		for( int i = 0 ; i < m_cameraSequence.Length  ; i++)
		{
			if( m_cameraSequence[ i ] != null )
			{
				tmpTextToPrint += m_cameraSequence[ i ].name  + "\n" ;
			}
		}
	
		Dbg.Log(tmpTextToPrint,Dbg.NBLogType.COMMON_LOG);
	}
	
	public void ResetCameraSequence( )
	{
		Dbg.Log("Reseting the Cameras Sequence.",Dbg.NBLogType.COMMON_LOG);
		
		m_cameraSequence = Camera.allCameras ;
	}
	
	public void PlaySequence( )
	{
		if( ( m_cameraSequence != null ) && ( m_cameraSequence.Length > 0 ) && ( m_cameraSequence[ 0 ] != null ) ) 
		{
			PlayCameraAnim( 0 ) ;
			m_playSequence = true ;
		}
		else
		{
			Dbg.LogWarn("Wrong parameter for the sequence",Dbg.NBLogType.COMMON_WARNING);
			return ;
		}
	}
	
	public void PlayCameraAnim( int p_index )
	{
		if( m_currentCamera != null ) 
		{
			m_currentCamera.enabled = false ;
		}
		
		m_currentCamera = m_cameraSequence[ p_index ] ;
		SelectCamera( m_currentCamera.name ) ;
		
		m_currentCamera.animation.Play( ) ;
		// Enabling the camera directly after SelectCamera makes it visible even when it is not in
		// m_cameras or m_cameras is null.
		m_currentCamera.enabled = true ;
		// Stores p_index + 1, which Update uses both to find the playing entry and as the 0-based
		// index of the next one.
		m_cameraIndex = ++p_index ;
	}
	
	
}
