/*
 * Gates game startup on a server check. StartupCheck stores the caller's callback and asks
 * Services to run the check. On success, the returned model is tested for maintenance, then for a
 * minimum version above the client's; either case shows a popup that quits or opens the store
 * instead of continuing. A null result or a failed request shows an error popup whose retry reruns
 * StartupCheck with the stored callback.
 */
using UnityEngine;
using Models;

public class ServerCheck : MonoBehaviour {

	/// <summary>
	/// Kept so that each retry resumes with the same continuation.
	/// </summary>
	VoidCallback m_callback;

	public void StartupCheck(VoidCallback p_callback)
	{
		this.m_callback	= p_callback;

		Services services	= SingletonComponent<Services>.Instance;

		if( null == services )
		{
			Dbg.LogError( "Cannot access Service class. We cannot start the game.", Dbg.NBLogType.COMMON_ERROR );
			// Startup halts here with no popup and no retry.
			return;
		}

		services.StartupCheck( OnStartupCheckSucess, OnStartupCheckFail );
	}

	private void OnStartupCheckSucess( Services.ServiceHandle p_handle )
	{
		Models.ServerCheck check	= (Models.ServerCheck)p_handle.returnValue;

		if( null == check )
		{
			Dbg.LogError( "ServerCheck is null! Retry.", Dbg.NBLogType.COMMON_ERROR );

			UIPopupController.Instance.ShowServerGenericError( RetryStartupCheck );
			return;
		}

		// Maintenance is checked first, so the version is only compared when the server is not in
		// maintenance.
		if( check.maintenance  == true )
		{
			if( null != UIPopupController.Instance)
			{
				UIPopupController.Instance.ShowOKPopupMSG( "common_info", "server_in_maintenance", CloseTheApplication,"common_quit_button");
				return;
			}
		}
		else if( CompareVersions(  check.minimum_version, GLOBAL.CLIENT_VERSION ) > 0 )
		{
			if( null != UIPopupController.Instance )
			{
				UIPopupController.Instance.ShowOKPopupMSG( "common_error", "error_force_update", GoToAppStore );
				return;
			}
		}

		// Also reached when a blocking condition holds but no popup controller exists.
		if( null != m_callback )
			m_callback();
	}

	private void OnStartupCheckFail( Services.ServiceHandle p_handle, string p_error )
	{
		Dbg.LogError( "StartupCheck Failed : " + p_error, Dbg.NBLogType.COMMON_ERROR );

		if( null == p_handle )
		{
			UIPopupController.Instance.ShowServerGenericError( RetryStartupCheck );
			return;
		}

		if( p_handle.IsNoInternet() )
		{
			UIPopupController.Instance.ShowNoNetMessage( RetryStartupCheck );
		}
		else
		{
			UIPopupController.Instance.ShowServerGenericError( RetryStartupCheck, p_handle.nReturnCode );
		}
	}

	private void RetryStartupCheck()
	{
		StartupCheck( m_callback );
	}

	// Compares dot-separated versions part by part, numerically where both parts are numbers.
	private static int CompareVersions( string p_a, string p_b )
	{
		string[] a	= ( p_a ?? "" ).Split( '.' );
		string[] b	= ( p_b ?? "" ).Split( '.' );

		// Missing parts count as "0", so "2" equals "2.0". For "1.10" against "1.9", 10 is greater
		// than 9 numerically, so the result is positive.
		for( int i = 0; i < Mathf.Max( a.Length, b.Length ); ++i )
		{
			string pa	= i < a.Length ? a[i] : "0";
			string pb	= i < b.Length ? b[i] : "0";
			int na, nb;
			int c	= ( int.TryParse( pa, out na ) && int.TryParse( pb, out nb ) ) ? na.CompareTo( nb ) : string.Compare( pa, pb );
			if( c != 0 )
				return c;
		}
		return 0;
	}

	private void CloseTheApplication()
	{
		Dbg.Log( "CloseTheApplication", Dbg.NBLogType.COMMON_LOG );
		
		Application.Quit();
	}

	private void GoToAppStore()
	{
		Dbg.Log( "GoToAppStore", Dbg.NBLogType.COMMON_LOG );

		Application.OpenURL( GLOBAL.APP_STORE_LINK );

		// The app quits after the store page is requested, so the player cannot continue on the
		// old version.
		CloseTheApplication();
	}
}
