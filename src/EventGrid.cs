/*
 * A two-dimensional grid of EventCell bound to DungeonEventStruct data.
 */
using UnityEngine;

public class EventGrid : NBUIGrid2D<EventCell, DungeonEventStruct> {
    public EventGrid() : base() { }
    
    void Start() {
    }

    void Update() {
    }
}
