using UnityEngine;

[RequireComponent(typeof(Animation))]
public class MascotFacial : MonoBehaviour {

	// Mecanim emotions, this types based on the facial textures.
	public enum FaceType {
		Default = 0,
		Angry1	= 1,
		Angry2	= 2,
		Cry1	= 3,	// C-01.
		Cry2	= 4,	// C-02.
		Evil1	= 5,	// E-01.
		Evil2	= 6,	// E-02.
		Growl1	= 7,	// G-01.
		Happy1	= 8,	// H-01.
		LookAway1	= 9,	// L-01.
		LookAway2	= 10,	// L-02.
		Love1	= 11,	// L-03.	NOTE! Its mischievousness.
		Love2	= 12,	// L-04
		Love3	= 13,	// L-05
		Moody1	= 14,	// M-01.
		Moody2	= 15,	// M-02.
		Oooh1	= 16,	// O-01.
		Pain1	= 17,	// P-01.
		Shameful1 = 18,	// S-01.
		Shameful2 = 19,	// S-02.
		Shameful3 = 20,	// S-05.
		Smile1	= 21,	// S-03.
		Smug1	= 22,	// S-04.
		Stun1	= 23,	// S-06.
		Stun2	= 24,	// S-07.
		Stun3	= 25,	// S-08.
		Stun4	= 26, 	// S-09.
		Stun5	= 27,	// S-10.
		Tear1	= 28,   // T-01.
		Tear2	= 29,   // T-02.
		Worry1	= 30,   // W-01.
		Worry2	= 31,   // W-02.
	}

	public bool m_loop = false;
	
	/// <summary>
	/// Entry i is the elapsed time after which animationList[i] is shown; it must be ascending and
	/// the same length as animationList.
	/// </summary>
	public float[] sequenceTime =
	{
		0,
		2,			// time length of first animation. 02 seconds.
		4,			// other agnimation, ...
		6,
	};
	
	public FaceType[] animationList =
	{
		FaceType.Default,
		FaceType.Angry1,
		FaceType.Cry1,
		FaceType.Love1,
	};
	
	// Sample textures for test.
	public Texture2D[] m_faceTextures;
	
	private FaceType m_faceType	= FaceType.Default;
	public FaceType faceType
	{
		get {
			return m_faceType;
		}
		set {
			m_faceType = value;
			Dbg.Log("Change Ocha face: " + value, Dbg.NBLogType.COMMON_LOG);
			
			// With no renderer the value is still stored, but nothing is drawn.
			if (m_faceRenderer) {
				// Usually expect to change on mecanim, But when being called from
				// other script dynamically, I fall back onto using different textures.
				int index = (int)m_faceType;
				// An index past the texture array keeps the current texture and only logs a
				// warning.
				if (index < m_faceTextures.Length) {
					m_faceRenderer.material.mainTexture = m_faceTextures[index];
				} else {
					Dbg.LogWarn("Face index is out of range: " + index,
                        Dbg.NBLogType.COMMON_WARNING);
				}
				
				m_faceRenderer.enabled = true;
				Dbg.Log("Face Renderer. Enable: " + m_faceRenderer.enabled
				        + ". Shader: " + m_faceRenderer.sharedMaterial.shader,
                        Dbg.NBLogType.COMMON_LOG);
				
   			} else {
				Dbg.LogWarn("Face Renderer is null!", Dbg.NBLogType.COMMON_WARNING);
			}
		}
	}

	private Transform m_mascotFace;
	private Renderer m_faceRenderer;
	private float m_expressionTime;
	private int m_index = 0;
	
	void Awake() {
		// Needs a child named Mascot_Facial; without one the renderer lookup throws.
		m_mascotFace = transform.FindChild("Mascot_Facial");
		m_faceRenderer = m_mascotFace.renderer;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		// Sometimes face renderer become invisible even if it set visible once.
		// It can set visible again each frame.
		if (m_faceRenderer != null && !m_faceRenderer.enabled) {
			Dbg.LogWarn("Face renderer was disabled.", Dbg.NBLogType.COMMON_WARNING);
			m_faceRenderer.enabled = true;
		}

		m_expressionTime += Time.deltaTime;

		// Break already complete animation.
		if(m_index >= sequenceTime.Length)
			return;

		// Several entries can fire in one frame after a long frame, so this loops until time is
		// behind the next entry. With times 0,2,4,6 and 5 s elapsed, faces 0 to 2 are applied in
		// turn.
		while(m_expressionTime > sequenceTime[m_index])
		{
			// Make Ochi face when change the timing through the arraies.
			faceType = animationList[m_index];

			// Compare the array size.
			if(++m_index >= sequenceTime.Length)
			{
				// Loop if this option had be enable.
				if(m_loop)
				{
					// Reset only after the last entry fires, so a looping sequence restarts from
					// entry 0.
					m_expressionTime = 0;	// reset time to zero.
					m_index = 0;
				}
				break;
			}
		}
	}
}
