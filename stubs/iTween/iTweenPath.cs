// Stand-in for iTween's visual path editor component (iTweenPath, global namespace): named node lists for iTween paths.
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
    public string pathName = string.Empty;
    public List<Vector3> nodes = new List<Vector3>();

    /// <summary>
    /// Nodes of the path with that name (not case-sensitive) among the scene's paths; null when none.
    /// </summary>
    public static Vector3[] GetPath(string requestedName)
    {
        foreach (Object found in FindObjectsOfType(typeof(iTweenPath)))
        {
            iTweenPath path = (iTweenPath)found;
            if (string.Equals(path.pathName, requestedName, System.StringComparison.OrdinalIgnoreCase))
            {
                return path.nodes.ToArray();
            }
        }
        Debug.Log("No path with that name (" + requestedName + ") exists! Are you sure you wrote it correctly?");
        return null;
    }

    public static Vector3[] GetPathReversed(string requestedName)
    {
        Vector3[] path = GetPath(requestedName);
        if (path != null)
        {
            System.Array.Reverse(path);
        }
        return path;
    }
}
