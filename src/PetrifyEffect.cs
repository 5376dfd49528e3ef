using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Grays the target renderers with a rock overlay while petrified, and spawns shake and shatter
/// effects under shakeParticleRoot. On break it restores the saved shaders and fader states.
/// targetRenderers must be set before any event method runs.
/// </summary>
public class PetrifyEffect : MonoBehaviour
{
	/// <summary>
	/// This effect has three different state.
	/// 1. Looping state while paralized, will stop when player is out of his paralized state.
	/// 2. <b>Basic state</b> after leaving glorall teritory. will last for 'basicStateDuration'
	/// 3. <b>Shatter</b> state after passed the 'basicState'. leaves ONE shatter on the corpse
	/// </summary>
	
	// final state gray blend value.
	protected static readonly float blendFactor = 0.333333f;	 
	
	// Petrify FX delay time after 
	protected static readonly float delayTime = 0.5f;

	#region Inspector Exposed Variables
	/// <summary>
	/// Addtional effect for the 'shattered' state.
	/// </summary>
	[SerializeField] 
	protected GameObject m_fxShatteredPrefab = null;
	
	/// <summary>
	/// Addtional effect for the 'shake' state.
	/// More air bubbles
	/// </summary>
	[SerializeField] 
	protected GameObject m_fxShakingPrefab = null;
		
	/// <summary>
	/// Shader applied.
	/// near Grey in color
	/// </summary>
	[SerializeField]
	protected Shader m_grayShader = null;
	
	/// <summary>
	/// Simple rocky pattern texture
	/// </summary>
	[SerializeField]
	protected Texture2D m_texRockOverlay = null;
	#endregion

	#region Variables
	/// <summary>
	/// Target Renderers. will be blend with rock texture
	/// </summary>
	public Renderer[] m_renderers;

	/// <summary>
	/// Stores the ModelFaders in original state
	/// FX's will disable these modelfaders from renderers when exiting out as bubbles.
	/// </summary>
	protected ModelFader[] m_faders;
	
	/// <summary>
	/// Stores the original shader of the renderers
	/// </summary>
	protected Shader[] m_defaultShaders;
	
	/// <summary>
	/// Fade in state of original 
	/// </summary>
	protected bool[] m_fading;
	
	#endregion
	
	#region InstantiateFx

	/// <summary>
	/// Spawned effects are tracked so a cutscene start can destroy them all.
	/// </summary>
	private List<GameObject> m_instantiatedEffects = new List<GameObject>();
	private bool m_cutscenePlaying = false;

	private NBTimer m_delayTimer = null;
	#endregion
	
	#region Properties

	/// <summary>
	/// Gets or sets the target renderers and initializes the renderer related variables
	/// </summary>
	/// <value>
	/// The target renderers.
	/// </value>
	public Renderer[] targetRenderers
	{
		private get { return m_renderers; }
		// This snapshots one shader per renderer, and ResetShader later puts that shader on every
		// material of the renderer. m_fading starts all false.
		set 
		{
			m_renderers = value;
			m_defaultShaders = new Shader[ m_renderers.Length ];
			m_faders = new ModelFader[ m_renderers.Length ];
			for(int i=0; i<m_renderers.Length; i++)
			{
				m_defaultShaders[i] = m_renderers[i].material.shader;
				// The entry is null when the renderer's object has no ModelFader.
				m_faders[i] = m_renderers[i].gameObject.GetComponent<ModelFader>();
			}
			
			m_fading = new bool[ m_renderers.Length ];
			for(int i=0; i<m_renderers.Length; i++)
			{
				m_fading[i] = false;
			}
		}
	}
	#endregion
		
	/// <summary>
	/// The shake particle root to attach the shake FX to when the effect is shaking
	/// </summary>
	public Transform shakeParticleRoot { get; set; }
	
	protected void InstatiateFx( GameObject p_prefab )
	{
		// No effects spawn while a cutscene is playing.
		if( m_cutscenePlaying == true )
			return;
		
		if( p_prefab != null )
		{
			GameObject go = Instantiate( p_prefab ) as GameObject;
			// The prefab's own world position becomes its local offset under the root.
			Vector3 temp = go.transform.position;
			go.transform.parent = shakeParticleRoot;
			go.transform.localPosition = temp;
			go.transform.localRotation = Quaternion.identity;
			
			m_instantiatedEffects.Add( go );
			
			// Enabling lets Update prune effects destroyed elsewhere.
			enabled = true;
		}
	}
	
	protected void Awake()
	{
		m_delayTimer = gameObject.AddComponent<NBTimer>();
		m_delayTimer.Name = "Petrify Fx Delay Timer";
		
		Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_start", OnCutsceneStart);
		Messenger<CutsceneController.CutsceneType>.AddListener("cutscene_end", OnCutsceneEnd);
		
		// The component stays disabled until an effect spawns or the target is petrified.
		enabled = false;
	}
	
	protected void OnDestroy()
	{
		// The listeners are removed so the messenger never calls back into a destroyed component.
		Messenger<CutsceneController.CutsceneType>.RemoveListener("cutscene_start", OnCutsceneStart);
		Messenger<CutsceneController.CutsceneType>.RemoveListener("cutscene_end", OnCutsceneEnd);
	}

#region Events
	public virtual void OnPetrified()
	{	
		if( targetRenderers != null && targetRenderers.Length > 0 )
		{
			for( int i=0; i<targetRenderers.Length; i++ )
			{
				for( int j=0; j<targetRenderers[i].materials.Length; j++ )
				{
					Material m = targetRenderers[i].materials[j];
					m.shader = m_grayShader;
					// The gray shader must expose _Texture2 and _Blend. The blend is fixed at one
					// third.
					m.SetTexture("_Texture2", m_texRockOverlay );
					m.SetFloat( "_Blend", blendFactor );
				}
			}
			
			for( int i=0; i<m_faders.Length; i++ )
			{
				if( null == m_faders[i] )
					continue;
				// The fader's enabled state is recorded so OnBreak can restore it.
				m_fading[i] = m_faders[i].enabled; // book keep the fading status
				m_faders[i].enabled = false;
			}
		}
		
		enabled = true;
	}

	/// <summary>
	/// When monster is about to break
	/// </summary>
	public void OnShake()
	{
		// A shake effect spawns only while the timer's Counter reads 0. Each spawn starts a
		// delayTime (0.5 s) countdown on it.
		if( m_delayTimer.Counter == 0.0f )
		{
			InstatiateFx( m_fxShakingPrefab );
			m_delayTimer.CountDown( delayTime );
		}
	}

	private void OnCutsceneStart( CutsceneController.CutsceneType p_cutscene )
	{
		m_cutscenePlaying = true;
		
		// The loop walks backwards so RemoveAt does not skip entries.
		for( int i=m_instantiatedEffects.Count-1; i>=0; i-- )
		{
			if( null != m_instantiatedEffects[i] )
				GameObject.Destroy( m_instantiatedEffects[i] );
			
			m_instantiatedEffects.RemoveAt( i );
		}
	}	
	
	private void OnCutsceneEnd( CutsceneController.CutsceneType p_cutscene )
	{
		m_cutscenePlaying = false;
	}

	/// <summary>
	/// When monster is shattered
	/// </summary>
	public void OnBreak()
	{
		// Fader states are restored before the shaders are reset and the shatter effect spawns.
		for( int i=0; i<m_faders.Length; i++ )
		{
			if( null != m_faders[i] )
				m_faders[i].enabled = m_fading[i];
		}
		
		ResetShader();
		InstatiateFx( m_fxShatteredPrefab );
		enabled = false;
	}
	
	public void OnShattered()
	{
		// This runs the full break first, then starts a fade on every fader that exists.
		OnBreak();
		for( int i=0; i<m_faders.Length; i++ )
		{
			if( null != m_faders[i] )
			{								
				m_faders[i].Fade(0.5f, 0.0f, 1.5f, null); 
			}
		}
	}
	
	
#endregion

	/// <summary>
	/// Resets the shader.
	/// </summary>
	private void ResetShader()
	{
		if( targetRenderers != null && targetRenderers.Length > 0 )
		{
			for( int i=0; i<targetRenderers.Length; i++ )
			{
				for( int j=0; j<targetRenderers[i].materials.Length; j++ )
				{
					Material m = targetRenderers[i].materials[j];
					m.shader = m_defaultShaders[ i ];
				}
			}
		}
	}
	
	
	void Update()
	{
		// Destroyed Unity objects compare equal to null, so this drops effects that have finished
		// or were removed.
		for( int i=m_instantiatedEffects.Count-1; i>=0; i-- )
		{
			if( null == m_instantiatedEffects[i] )
				m_instantiatedEffects.RemoveAt( i );
		}
	}
}
