/*
 * Holds a battle pet's settings: offset from the player, move and turn speeds, player and monster
 * references, and skill-animation flags; it declares no methods.
 */
using UnityEngine;

public class PetBattle : MonoBehaviour
{
	[SerializeField]
	private	Vector3 	m_targetOffsetFromPlayer = new Vector3(1.0f, 0.0f, 0.5f);
	public float speed = 2.0f;
	public float rotSpeed = 160.0f;
	public Player m_playerRef;
	public Monster m_monsterRef;
	public bool tryToPlaySkillAnim = false;
	public bool isPlayingSkillAnim = false;
	private NBAnimation m_nbAnim = null;
	private Transform	m_cachedTransform;
	
} // class
