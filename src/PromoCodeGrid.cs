/*
 * A 2D grid of PromoCodeCell entries with a reference to its draggable panel.
 */
using UnityEngine;
using Models;

public class PromoCodeGrid : NBUIGrid2D<PromoCodeCell, PromoCodeData> {
	public UIDraggablePanel m_scrollView;
}
