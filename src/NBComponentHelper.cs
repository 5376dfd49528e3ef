/*
 * Returns the GameObject's existing component of type T, adding one only when none is attached.
 */
using UnityEngine;

public static class NBComponentHelper
{
    public static T GetOrAddComponent<T> ( this GameObject _gao ) where T : Component
    {
        T component = _gao.GetComponent<T>();
        if ( component == null )
        {
            component = _gao.AddComponent<T>();
        }
        return component;
    }
}
