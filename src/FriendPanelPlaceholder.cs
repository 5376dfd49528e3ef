/*
 * Empty NBUIMenuPanel subclass that adds nothing to its base panel.
 */
using UnityEngine;

public class FriendPanelPlaceholder : NBUIMenuPanel {
	
}
