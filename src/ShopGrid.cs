using UnityEngine;
using Models;
/// <summary>
/// Shop Grid
/// </summary>
public class ShopGrid : NBUIGrid2D<ShopCell, ServerStoreItem>
{
	void Start ()
	{
	}
	
	void Update ()
	{	
		
	}
}
