// Stand-in for the Unity engine's Material and Shader (UnityEngine); no engine on this machine.
using System.Collections.Generic;

namespace UnityEngine
{
    // Every shader name is known; the same name gives the same shader.
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, Vector4> s_globalVectors = new Dictionary<string, Vector4>();

        /// <summary>
        /// An unknown name creates a shader here, so null never comes back, unlike Unity, which
        /// returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!s_shaders.TryGetValue(name, out shader))
            {
                shader = new Shader();
                shader.name = name;
                s_shaders[name] = shader;
            }
            return shader;
        }

        public static void SetGlobalVector(string propertyName, Vector4 vec)
        {
            s_globalVectors[propertyName] = vec;
        }
    }

    // Holds its properties by name; a new material has the main colour and texture of a plain shader.
    public class Material : Object
    {
        Dictionary<string, object> m_properties = new Dictionary<string, object>();
        internal Renderer m_owner;

        public Shader shader { get; set; }

        // For a blank material loaded as a resource.
        Material()
            : this((Shader)null)
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = string.Empty;
            m_properties["_Color"] = Color.white;
            m_properties["_MainTex"] = null;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_properties = new Dictionary<string, object>(source.m_properties);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get
            {
                object value;
                return m_properties.TryGetValue("_MainTex_Scale", out value) ? (Vector2)value : new Vector2(1f, 1f);
            }
            set { m_properties["_MainTex_Scale"] = value; }
        }

        /// <summary>
        /// True only for properties set on this material, so any name given to SetColor, SetFloat
        /// or SetTexture counts, unlike Unity, which asks whether the shader declares the property.
        /// </summary>
        public bool HasProperty(string propertyName)
        {
            return m_properties.ContainsKey(propertyName);
        }

        public Color GetColor(string propertyName)
        {
            object value;
            return m_properties.TryGetValue(propertyName, out value) && value is Color ? (Color)value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetColor(string propertyName, Color color)
        {
            m_properties[propertyName] = color;
        }

        public void SetFloat(string propertyName, float value)
        {
            m_properties[propertyName] = value;
        }

        Texture GetTexture(string propertyName)
        {
            object value;
            return m_properties.TryGetValue(propertyName, out value) ? value as Texture : null;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            m_properties[propertyName] = texture;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            m_properties[propertyName + "_Offset"] = offset;
        }
    }
}
