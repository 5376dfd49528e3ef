using System;
using UnityEngine;

/// <summary>
/// Gacha result.
/// </summary>
public class GachaResult : MonoBehaviour
{
	/// <summary>
	/// The GachaResult type enumerations.
	/// </summary>
	public enum Type
	{
		Social,
		Premium
	};
	
	/// <summary>
	/// The active element.
	/// </summary>
	private GameObject m_activeElement = null;

	/// <summary>
	/// The type.
	/// </summary>
	public Type m_type;

	/// <summary>
	/// The type of the element.
	/// </summary>
	public Element.Type m_elementType;

	/// <summary>
	/// The background sprite.
	/// </summary>
	public UISprite m_background;
	
	/// <summary>
	/// The background's AnimUV component.
	/// </summary>
	public AnimatedUVs m_uvAnimBackground;
	
	/// <summary>
	/// The sprite header.
	/// </summary>
	public UISprite m_spriteHeader;
	
	/// <summary>
	/// The sprite frame.
	/// </summary>
	public UISprite m_spriteFrame;
	
	/// <summary>
	/// The sprite item.
	/// </summary>
	public UISprite m_spriteItem;
	
	/// <summary>
	/// Whether to display item with 3D model.
	/// </summary>
	public bool m_display3DModel = false;
	
	/// <summary>
	/// The 3D model's center pivot to which the 3D model aligned.
	/// </summary>
	public Transform m_3DModelRotationCenter;

	/// <summary>
	/// The 3D model's bone.
	/// </summary>
	private Transform m_3DModelRoot;
	
	/// <summary>
	/// The 3D model.
	/// </summary>
	private GameObject m_3DModel;
	
	/// <summary>
	/// Specifies the 3D model created from the database for using elsewhere.
	/// </summary>
	private GameObject m_3DModelCreated;
	
	/// <summary>
	/// Reference to the character element declaring the model and assets.
	/// </summary>
	private CharacterElement m_characterElement;

	/// <summary>
	/// The statistics sprite.
	/// </summary>
	[SerializeField]
	private UISprite m_statsSprite;

	/// <summary>
	/// The resistance sprite.
	/// </summary>
	[SerializeField]
	private UISprite m_resistSprite;

	/// <summary>
	/// The m_item info.
	/// </summary>
	public ItemInfo m_itemInfo;

	/// <summary>
	/// The particles.
	/// </summary>
	public GameObject[] m_particles;

	/// <summary>
	/// The up toward particles.
	/// </summary>
	[SerializeField]
	private GameObject m_upperwardParticle;

	/// <summary>
	/// Whether to show the element's particle.
	/// </summary>
	private bool m_showParticles;

	/// <summary>
	/// The element's ratio.
	/// </summary>
	public GameObject[] m_elements = new GameObject[5];
	
	/// <summary>
	/// The element's background colour.
	/// </summary>
	public Color[] m_elementColors = new Color[5];
	
	/// <summary>
	/// The box's rotation speed.
	/// </summary>
	public float m_3DModelRotationSpeed = -60.0f;
	
	/// <summary>
	/// Whether the result is being shown.
	/// </summary>
	private bool m_isShowing;

	/// <summary>
	/// Whether the result is being skipped.
	/// </summary>
	private bool m_isSkipping = false;
	
	/// <summary>
	/// Whether the result could be skipped.
	/// </summary>
	private bool m_skippable = false;

	/// <summary>
	/// Sets and gets the type of the element.
	/// </summary>
	/// <value>The type of the element.</value>
	public Element.Type elementType
	{
		// Turns off every element slot except the chosen one; the chosen one is only activated
		// after OnShowParticles has set m_showParticles.
		set
		{
			m_elementType = value;
			for (int i = 0; i < m_elements.Length; i++)
			{
				// The element enum value is used as an index into m_elements, so the array order
				// must follow Element.Type.
				if (i != (int)m_elementType)
				{
					if (m_elements[i])
					{
						m_elements[i].SetActiveRecursively(false);						
					}
				}
				else
				{
					m_activeElement = m_elements[i];

                    if (m_activeElement && m_showParticles)
                    {
                        m_activeElement.SetActiveRecursively(true);
                        ParticleSystemController controller = m_activeElement.GetComponent<ParticleSystemController>();
                        if (controller)
                        {
                            controller.Clear();
                            // The effect is cleared and pre-simulated by half a second so it
                            // appears already running instead of starting from nothing.
                            controller.Simulate(0.5f);
                            controller.Play();
                        }
                    }
				}
			}
		}
	}
	
	/// <summary>
	/// Gets the active element.
	/// </summary>
	/// <value>The active element.</value>
	public GameObject activeElement
	{
		get
		{
			return m_activeElement;
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether this instance is showing.
	/// </summary>
	/// <value><c>true</c> if this instance is showing; otherwise, <c>false</c>.</value>
	public bool IsShowing
	{
		get
		{
			return m_isShowing;
		}
		set
		{
			m_isShowing = value;
		}
	}
	
	/// <summary>
	/// Validations.
	/// </summary>
	private void OnEnable() 
	{
		m_isShowing = true;
		
		// These checks only log; null slots are still skipped elsewhere by truthiness tests.
		Dbg.Assert(m_elements.Length > 0, "Elements is 0");
		foreach (GameObject obj in m_elements)
		{
			Dbg.Assert(obj != null, "Missing Element Particle");
		}
		
		Dbg.Assert(m_particles.Length > 0, "Particles is 0");
		foreach (GameObject obj in m_particles)
		{
			Dbg.Assert(obj != null, "Missing Particles");
		}
	}

	/// <summary>
	/// Destroys the asset bundle on disabled.
	/// </summary>
	private void OnDisable()
	{
		m_isShowing = false;
		
		// The model and its assets are released when the object is disabled, so a reveal that is
		// hidden and shown again has to call Show3DModel again.
		if (m_3DModelCreated != null)
		{
			CharacterElement.DestroyAssetBundleCharacterModel(m_3DModelCreated, false);
			m_3DModelCreated = null;
		}
		
		if (m_characterElement != null)
		{
			m_characterElement.ReleaseAssets();
			m_characterElement = null;
		}
	}

	/// <summary>
	/// Gets a value indicating whether this instance is skipping animation.
	/// </summary>
	/// <value><c>true</c> if this instance is skipping; otherwise, <c>false</c>.</value>
	public bool IsSkipping
	{
		get
		{
			return m_isSkipping;
		}
	}
	
	/// <summary>
	/// Sets and gets whether this instance could be skipped.
	/// </summary>
	/// <value><c>true</c> if this instance could be skipped; otherwise, <c>false</c>.</value>
	public bool CanBeSkipped
	{
		get
		{
			return m_skippable;
		}
		set
		{
			m_skippable = value;
		}
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// All element slots start hidden; the active slot is only remembered here and becomes
		// visible when particles are shown.
		for (int i = 0; i < m_elements.Length; i++)
		{
			if (m_elements[i])
			{
				m_elements[i].SetActiveRecursively(false);
				if (i == (int)m_elementType)
				{
					m_activeElement = m_elements[i];
				}
			}
		}
		
		// The item info starts fully transparent; the reveal animation is left to fade it in.
		m_itemInfo.alpha = 0;

        switch (m_type)
        {
            case Type.Premium:
                m_spriteHeader.spriteName = "ItemDetail_Header_Premium";
                break;
            case Type.Social:
            default:
                m_spriteHeader.spriteName = "ItemDetail_Header_Common";
                break;
        }
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		// Escape is ignored while any animation plays; afterwards it closes an open subtitle
		// first, and otherwise acts as the first ItemInfo button.
		if (Input.GetKeyDown(KeyCode.Escape) && !animation.isPlaying)
		{
			// check if the subtitle is on or off
			SubtitlePopup subtitle = FindObjectOfType(typeof(SubtitlePopup)) as SubtitlePopup;
			if (null != subtitle && subtitle.gameObject.active)
			{
				subtitle.gameObject.SendMessage("OnRelease", SendMessageOptions.DontRequireReceiver);
				return;
			}
			else
			{
				ItemInfo[] Iis = gameObject.GetComponentsInChildren<ItemInfo>(true);
				if (Iis.Length > 0)
				{
					UIButtonMessage buttonMessageInformation = Iis[0].GetComponent<UIButtonMessage>();
					if (null != buttonMessageInformation)
					{
						buttonMessageInformation.target.SendMessage(buttonMessageInformation.functionName, gameObject, SendMessageOptions.DontRequireReceiver);
						return;
					}
				}					
			}
		}
		
		// Fast forward the item opening animation when a touch on the screen ends.
		if (Input.GetMouseButton(0) || (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended))
		{
			// Skipping happens only once per reveal and only after CanBeSkipped is set true.
			if (!m_isSkipping)
			{
				if (m_skippable)
				{
					m_isSkipping = true;
					foreach (AnimationState anim in animation)
					{
						// Moving every clip to its end jumps the reveal straight to its final
						// pose.
						anim.normalizedTime = 1.0f;
					}
					
					// m_particles must hold at least two entries: index 0 is the build-up effect,
					// which is hidden, and index 1 is the burst effect, which plays at once.
					m_particles[0].gameObject.SetActiveRecursively(false);
					ParticleSystem[] systems = m_particles[1].GetComponentsInChildren<ParticleSystem>();
					foreach (ParticleSystem system in systems)
					{
						// Start delays are cleared so the effects fire now instead of at their
						// timed point in the skipped animation.
						system.startDelay = 0.0f;
						system.Play();
					}
					
					if (m_activeElement != null)
					{
						ParticleSystem[] childSystems = m_activeElement.GetComponentsInChildren<ParticleSystem>();
						foreach (ParticleSystem system in childSystems)
						{
							system.startDelay = 0.0f;
							system.Play();
						}
					}
				}
			}
		}
		
		if (m_3DModelRoot != null && m_3DModelRotationSpeed != 0)
		{
			// Rotate the particle when the scale is greater than 0.59, OpenAnim is completed.
			if(0.59f < m_spriteItem.transform.parent.localScale.x)
			{
				// The default speed of -60 turns the model 60 degrees per second in the negative
				// direction around the vertical axis.
				m_3DModelRoot.RotateAround(m_3DModelRotationCenter.position, Vector3.up, 
					m_3DModelRotationSpeed * Time.deltaTime);
			}
		}
	}
	
	/// <summary>
	/// Enables the required stat.
	/// </summary>
	/// <param name="p_enable">Validates need to enable the stat.</param>
	public void EnableStatsSprite(bool p_enable)
	{
		if (m_statsSprite != null)
		{
			m_statsSprite.gameObject.SetActiveRecursively(p_enable);
		}
	}
	
	/// <summary>
	/// Enables the resist UI.
	/// </summary>
	/// <param name="p_enable">Validates need to enable the resist.</param>
	public void EnableResistSprite(bool p_enable)
	{
		if (m_resistSprite != null)
		{
			m_resistSprite.gameObject.SetActiveRecursively(p_enable);
		}
	}
	
	/// <summary>
	/// Enable or disable the upper particle.
	/// </summary>
	/// <param name="p_enable"><c>True</c> to enable, <c>false</c> to disable</param>
	public void EnableUpperwardParticle(bool p_enable)
	{
		if (m_upperwardParticle != null)
		{
			m_upperwardParticle.SetActiveRecursively(p_enable);
		}
	}
	
	/// <summary>
	/// Sets and starting animation time
	/// </summary>
	/// <param name="p_startTime">The start time of the reveal animation (normalised from 0-1)</param>
	public void SetAnimationStartTime(float p_startTime)
	{
		animation["Anim_Reveal"].normalizedTime = p_startTime;
	}
	
	/// <summary>
	/// shows the 3d model.
	/// </summary>
	public void Show3DModel(ItemDetails item, GameObject obj, SkinnedMeshRenderer smr = null)
	{
		if (obj != null)
		{
			// Hide sprite as we need to display 3d model instead
			if (m_spriteFrame != null)
			{
				m_spriteFrame.gameObject.active = false;
			}
			
			if (m_spriteItem != null)
			{
				m_spriteItem.gameObject.active = false;
			}
			
			// Show 3D model
			obj.active = true;
			if (obj.animation != null)
			{
				// Sampling one frame of the idle clip and then stopping holds the model in that
				// pose without playing it.
				obj.animation.Play("Custom_Idle_02");
				obj.animation.Sample();
				obj.animation.Stop();
				obj.animation.playAutomatically = false;
			}
			
			m_3DModel = obj;
			
			Transform rootTransform = null;
			if (m_3DModelRotationCenter != null)
			{
				rootTransform = m_3DModelRotationCenter.transform.Find(item.equipment.part.ToString());
			}
			
			// A null root only logs here; the sprite-fitted path below then places the model under
			// the rotation centre.
			Dbg.Assert(rootTransform != null, "Missing reference.");
			
			// Get the 3D model's bone
			if (smr == null)
			{
				// Without a renderer passed in, the model's own renderer must be a
				// SkinnedMeshRenderer, or the bounds read below fail.
				smr = obj.renderer as SkinnedMeshRenderer;
			}
			
			Bounds bounds = smr.sharedMesh.bounds;
			
			if (item.equipment.part == Equipment.Part.Weapon)
			{
				// Weapons spin around their first bone; other parts spin around the object's first
				// child transform.
				m_3DModelRoot = smr.bones[0];
			}
			else
			{
				m_3DModelRoot = obj.transform.GetChild(0);
			}
			
			if (rootTransform != null)
			{
				// The local transform is saved and restored so that reparenting keeps the model's
				// authored offset relative to the new socket.
				Vector3 localScale = obj.transform.localScale;
				Quaternion localRotate = obj.transform.localRotation;
				Vector3 localPosition = obj.transform.localPosition;
				
				obj.transform.parent = rootTransform;
				obj.transform.localScale = localScale;
				obj.transform.localRotation = localRotate;
				obj.transform.localPosition = localPosition;
			}
			else if (m_spriteItem != null)
			{
				// Scales the model so the length of its bounds diagonal matches the sprite's
				// width; for example a sprite width of 200 and a diagonal of 4 give a factor of
				// 50.
				float ratio = m_spriteItem.transform.localScale.x/bounds.size.magnitude;
				Vector3 scale = obj.transform.localScale * ratio;
				Vector3 position = -obj.transform.InverseTransformPoint(m_3DModelRoot.localToWorldMatrix * bounds.center);
				
				obj.transform.parent = m_3DModelRotationCenter;
				obj.transform.localScale = scale;
				obj.transform.localPosition = position;
			}
			
			// Only the renderer's own object moves to PopUpLayer, so it is drawn by the popup
			// camera.
			smr.gameObject.layer = LayerMask.NameToLayer("PopUpLayer");
		}
	}
	
	/// <summary>
	/// Shows the 3d model.
	/// </summary>
	/// <param name="item">Item.</param>
	public void Show3DModel(ItemDetails item)
	{
		if (m_display3DModel)
		{
			// Any earlier model and assets are released first, so that showing a new item does not
			// keep the previous one loaded.
			if (m_3DModelCreated != null)
			{
				CharacterElement.DestroyAssetBundleCharacterModel(m_3DModelCreated, false);
				m_3DModelCreated = null;
			}
			
			if (m_characterElement != null)
			{
				m_characterElement.ReleaseAssets();
				m_characterElement = null;
			}
			
			CharacterGenerator.GenerateCharacterElementModel((obj) =>
			{
				// Stores the created model and its element so that OnDisable can release them
				// later.
				m_3DModelCreated = obj;
				m_characterElement = item.equipment.characterElement;
				Show3DModel(item, obj);
			}, item.equipment.characterElement);
		}
	}

	/// <summary>
	/// Shows the particles.
	/// </summary>
	private void OnShowParticles()
	{
		// The flag is set before activation so that a later change of elementType also shows and
		// restarts the new element's particles.
		m_showParticles = true;
		
		if (m_activeElement)
		{
			m_activeElement.SetActiveRecursively(true);
			ParticleSystemController controller = m_activeElement.GetComponent<ParticleSystemController>();
			if (controller)
			{
				controller.Clear();
				controller.Simulate(0.5f);
				controller.Play();
			}
		}
	}
}
