/*
 * Defines five message handlers that do nothing.
 */
using UnityEngine;

public class Friend : MonoBehaviour
{
	void OnDamageWindow() {}
	void OnWindDown() {}
	void OnAttackEnd() {}
	void OnTrailStart() {}
	void OnTrailEnd() {}
}
