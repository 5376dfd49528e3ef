// Stand-in for the Unity engine's Texture and Texture2D (UnityEngine); no engine on this machine.
namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB4444 = 2,
        RGBA32 = 4,
        ARGB32 = 5,
        ETC_RGB4 = 34
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public class Texture : Object
    {
        internal int m_width;
        internal int m_height;

        public int width { get { return m_width; } }
        public int height { get { return m_height; } }
        public FilterMode filterMode { get; set; }
    }

    // Holds its size only; no pixels are decoded.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_width = width;
            m_height = height;
            filterMode = FilterMode.Bilinear;
        }

        /// <summary>
        /// The format and mipmap arguments are ignored and only the size is kept, while Unity
        /// creates the texture in the asked format, with mipmaps if asked.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
            : this(width, height)
        {
        }

        /// <summary>
        /// The format, mipmap and linear arguments are all ignored here, unlike Unity, which uses
        /// them to create the texture.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
            : this(width, height)
        {
        }

        // Takes the size from a PNG or JPEG header; other data gives Unity's 8x8 error image.
        public bool LoadImage(byte[] data)
        {
            if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                m_width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                m_height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            if (data != null && data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    // Start-of-frame markers (baseline, progressive ...) carry the size.
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        m_height = (data[i + 5] << 8) | data[i + 6];
                        m_width = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            m_width = 8;
            m_height = 8;
            return false;
        }

        // Lays the textures out in one row and returns each one's UV rectangle in the atlas.
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
        {
            int totalWidth = 0;
            int maxHeight = 0;
            for (int i = 0; i < textures.Length; i++)
            {
                if (textures[i] == null)
                    continue;
                totalWidth += textures[i].width + (totalWidth > 0 ? padding : 0);
                maxHeight = Mathf.Max(maxHeight, textures[i].height);
            }
            float scale = 1f;
            if (totalWidth > maximumAtlasSize || maxHeight > maximumAtlasSize)
                scale = (float)maximumAtlasSize / Mathf.Max(totalWidth, maxHeight);
            m_width = Mathf.Max(1, Mathf.CeilToInt(totalWidth * scale));
            m_height = Mathf.Max(1, Mathf.CeilToInt(maxHeight * scale));

            Rect[] rects = new Rect[textures.Length];
            float x = 0f;
            for (int i = 0; i < textures.Length; i++)
            {
                if (textures[i] == null)
                    continue;
                float w = textures[i].width * scale;
                float h = textures[i].height * scale;
                rects[i] = new Rect(x / m_width, 0f, w / m_width, h / m_height);
                x += w + padding * scale;
            }
            return rects;
        }
    }
}
