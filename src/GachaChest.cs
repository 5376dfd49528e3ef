/*
 * Per-tier chest models toggled by GachaCave.ShowChest, index 0 being tier 1.
 */
using UnityEngine;

public class GachaChest : MonoBehaviour
{
	public GameObject[] m_chests = new GameObject[5];
}
