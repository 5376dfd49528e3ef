/*
 * Two-dimensional grid of dragon-point shop cells with a draggable scroll panel.
 */
using UnityEngine;

public class DragonPointsExchangeGrid : NBUIGrid2D<DragonPointsExchangeCell, Models.ShopData>
{
    public UIDraggablePanel m_scrollView;
}
