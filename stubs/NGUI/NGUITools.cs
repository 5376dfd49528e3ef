// Stand-in for the NGUI UI library's helpers (NGUITools, NGUIMath, ByteReader); no NGUI on this machine.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// Sends funcName with param to every active object.
    /// </summary>
    public static void Broadcast(string funcName, object param)
    {
        Object[] gos = Object.FindObjectsOfType(typeof(GameObject));
        foreach (Object obj in gos)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                go.SendMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// The first camera that draws the given layer.
    /// </summary>
    public static Camera FindCameraForLayer(int layer)
    {
        int layerMask = 1 << layer;
        foreach (Camera cam in Camera.allCameras)
        {
            if ((cam.cullingMask & layerMask) != 0)
            {
                return cam;
            }
        }
        return null;
    }

    /// <summary>
    /// The component T on go or on the nearest parent that has one.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
        {
            return null;
        }
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
            {
                return comp;
            }
        }
        return null;
    }
}

public static class NGUIMath
{
    /// <summary>
    /// The bounds, in root's space, of the active widgets on and under child. A widget covers
    /// its relativeSize centred on its position, times its transform's scale.
    /// </summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
    {
        UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
        bool first = true;
        Bounds b = new Bounds(Vector3.zero, Vector3.zero);
        foreach (UIWidget w in widgets)
        {
            Vector2 half = w.relativeSize * 0.5f;
            for (int i = 0; i < 4; ++i)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, 0f);
                Vector3 p = root.InverseTransformPoint(w.cachedTransform.TransformPoint(corner));
                if (first)
                {
                    b = new Bounds(p, Vector3.zero);
                    first = false;
                }
                else
                {
                    b.Encapsulate(p);
                }
            }
        }
        return b;
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans);
    }
}

/// <summary>
/// Reads a text asset line by line.
/// </summary>
public class ByteReader
{
    private string m_text;
    private int m_offset;

    public ByteReader(TextAsset asset)
    {
        m_text = Encoding.UTF8.GetString(asset.bytes).TrimStart('\uFEFF');
    }

    public bool canRead
    {
        get { return m_text != null && m_offset < m_text.Length; }
    }

    /// <summary>
    /// The next line without its line break, or null at the end.
    /// </summary>
    public string ReadLine()
    {
        if (!canRead)
        {
            return null;
        }
        int end = m_text.IndexOf('\n', m_offset);
        if (end < 0)
        {
            end = m_text.Length;
        }
        string line = m_text.Substring(m_offset, end - m_offset).TrimEnd('\r');
        m_offset = end + 1;
        return line;
    }

    /// <summary>
    /// Reads the remaining "key separator value" lines: key and value are trimmed, lines without
    /// the separator are skipped, and a later key replaces an earlier one.
    /// </summary>
    public Dictionary<string, string> ReadDictionary(char separator)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        string line;
        while ((line = ReadLine()) != null)
        {
            int index = line.IndexOf(separator);
            if (index < 0)
            {
                continue;
            }
            dict[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
        }
        return dict;
    }
}
