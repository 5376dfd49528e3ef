// Stand-in for the NGUI UI library's sprite atlas (UIAtlas); no NGUI on this machine.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named list of sprites on one material. A reference atlas (replacement set) answers with
/// the atlas it points to.
/// </summary>
public class UIAtlas : MonoBehaviour
{
    public class Sprite
    {
        public string name;
    }

    public List<Sprite> spriteList = new List<Sprite>();

    [SerializeField] private Material m_material;
    [SerializeField] private UIAtlas m_replacement;

    public UIAtlas replacement
    {
        get { return m_replacement; }
        set { m_replacement = (value == this) ? null : value; }
    }

    public Material spriteMaterial
    {
        get { return (m_replacement != null) ? m_replacement.spriteMaterial : m_material; }
        set { m_material = value; }
    }

    public Texture texture
    {
        get
        {
            Material mat = spriteMaterial;
            return (mat != null) ? mat.mainTexture : null;
        }
    }

    public List<string> GetListOfSprites()
    {
        if (m_replacement != null)
        {
            return m_replacement.GetListOfSprites();
        }
        List<string> list = new List<string>();
        foreach (Sprite sprite in spriteList)
        {
            list.Add(sprite.name);
        }
        return list;
    }

    public bool Contains(string spriteName)
    {
        return GetListOfSprites().Contains(spriteName);
    }
}
