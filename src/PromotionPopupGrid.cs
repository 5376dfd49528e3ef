using UnityEngine;

/// <summary>
/// Grid that creates one PromotionWindow cell for each PromotionData.
/// </summary>
public class PromotionPopupGrid : NBUIGrid2D<PromotionWindow, PromotionData>
{
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
