using UnityEngine;

// A grid provide cell created from CollectionViewerCell
public class CollectionViewerGrid : NBUIGrid2D<CollectionViewerCell, CollectionData>
{
    private void Start()
    {
    }

    void Update()
    {

    }
}
