/*
 * UIButton subclass with no added behaviour, used as the bottom bar's button type.
 */
using UnityEngine;

public class BottomMenuButton : UIButton {
	
}
