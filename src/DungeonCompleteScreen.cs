/*
 * Each time the screen is enabled it pushes its first menu panel, and Reset clears the panel
 * stack.
 */
using UnityEngine;

public class DungeonCompleteScreen : NBUIMenuScreen
{
	
	public override void OnEnable()
	{
		Init();
	}
		
	public override void Start()
	{	
	}
	
	protected override void Reset()
	{
		ClearStack();
	}
	
	protected override void Init()
	{
		PushPanel(menuPanels[0]);
	}

	void OnButtonClick(GameObject source)
	{
		
	}
}
