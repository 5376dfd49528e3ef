using UnityEngine;

/// <summary>
/// A class which detects the collision between two objects.
/// Supports OnTriggerEnter callbacks to other components and also can trigger/send a callback.
/// </summary>
public class CollisionDetector : MonoBehaviour
{
    /// <summary>
    /// Called for each trigger entry whose tag differs from this object's, so objects sharing a tag
    /// never report one another.
    /// </summary>
    public delegate void CollisionCallback(Collider p_other);
    public CollisionCallback collisionCallback;

    void OnTriggerEnter(Collider p_other)
    {
        if (null == collisionCallback)
            return;

        if (p_other.tag != tag)
            collisionCallback( p_other );
    }
}
