/*
 * Takes snapshots of the loaded Unity objects, totals their runtime memory by category and writes
 * one report to the MEMORY_INFO log. RefreshMemoryInfo clears every InfoType, then FindAllInfo
 * fills m_objectInfo from every loaded object before building the per-type lists, so each entry
 * can be flagged as also present in the full object list. Update starts a refresh on a timer or
 * when m_PRINT_MEMORY_INFO is set. Start disables the component, so Update runs only after
 * something enables it again; RefreshMemoryInfo is public and can still be called directly.
 */
using System.Text;
using System.Collections.Generic;
using System;
using UnityEngine;

public class MemoryInfo : SingletonComponent<MemoryInfo>
{
   /// <summary>
   /// One object's record: its name, its runtime memory size as returned by
   /// NBProfiler.GetRuntimeMemorySize, and whether an object with the same name is also in
   /// m_objectInfo.
   /// </summary>
   public class Info
    {
        public string name = string.Empty;
        public long size = 0;
        public bool isInObject = false;
        public Info()
        {
		}
    }

    /// <summary>
    /// Holds a list of Info records together with a running byte total, so Size never has to walk
    /// the list.
    /// </summary>
    public class InfoType
    {
        private Type type=null;
        private long m_size = 0;
        public bool m_showList = false;
        private List<Info> m_infos=new List<Info>();

        public InfoType(Type _type=null)
        {
            type = _type;
            m_size = 0;
        }

        /// <summary>
        /// The total and the list change together; adding the same Info twice counts its size
        /// twice.
        /// </summary>
        public void AddInfo(Info _info)
        {
            m_size += _info.size;
            m_infos.Add(_info);
        }

        /// <summary>
        /// Resets both the total and the list, keeping the Type and m_showList.
        /// </summary>
        public void ClearInfo()
        {
            m_size = 0;
            m_infos.Clear();
        }

        public long Size
        {
            get { return m_size; }
        }

        public Type Type
        {
            get { return type; }
        }
        public int Count
        {
            get { return m_infos.Count; }
        }

        /// <summary>
        /// Linear scan comparing exact names, so for every record GetInfosFrom checks costs one
        /// pass over m_objectInfo.
        /// </summary>
        public bool IncludeName(string _name)
        {
            foreach(Info i in m_infos)
            {
                if (i.name == _name) return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a header line with the type, count and total in MB; when m_showList is true, one
        /// line per record follows it, then two blank lines.
        /// </summary>
        override public string ToString()
        {
            StringBuilder info = new StringBuilder();

            if (m_showList)
            {
                foreach (Info i in m_infos)
                {
                    float size = NBProfiler.BytesToMegaByte(i.size);
                    info.Append(string.Format("{0}\t{1}\t\t{2:0.00}MB\n", i.isInObject, i.name, size));
                }
            }

            string infotype = string.Empty;
            if (type != null)
            {
                infotype = type.ToString();
            }

            float typeSize = NBProfiler.BytesToMegaByte(m_size);
            string size_info = string.Format("{0}\t\tCount:{1}\t\tSize:{2:0.00}MB\n",  infotype , m_infos.Count, typeSize);
            if (m_showList)
            {
                // The per-record lines are built first but appended after the header, so the
                // summary always comes first.
                size_info = size_info + info.ToString() + "\n\n";
            }
            info = null;
            return size_info;
        }
    }

    /// <summary>
    /// When false, m_currentTime never grows, so only m_PRINT_MEMORY_INFO can start a refresh.
    /// </summary>
    public Boolean m_useRefreshRate = false;
    public int m_refreshRate = 10;      //check memory in a fix time spacing
    public Boolean m_PRINT_MEMORY_INFO=false;   //press to get current memory info

    public Boolean m_showGao = true;
    public Boolean m_showTexture = true;
    public Boolean m_showMesh = true;
    public Boolean m_showMeshList = true;
    public Boolean m_showMaterial = true;
    public Boolean m_showAnim = true;
    public Boolean m_showAnimList = true;
    public Boolean m_showAudio = true;
    public Boolean m_showAudioList = true;
    public Boolean m_showAtlasInfo = true;  //show atlas infos on every ui sprites
    public Boolean m_showUnamedFile = false;//show all unamed files
    public Boolean m_showSmallFile = false; //show small files
    /// <summary>
    /// Update resets this flag after the scene search runs, so each time it is set produces one
    /// search.
    /// </summary>
    public Boolean m_findUISprite = false;  //press to find UISprite gao in current scene


    /// <summary>
    /// FindAllInfo puts objects below this size into m_smallFile, and GetInfosFrom uses it as the
    /// default size filter.
    /// </summary>
    public float m_smallFileSize = 0.1f;    //size in MB, the small file type of this size will be recorded
    /// <summary>
    /// Only the non-atlas texture list uses this threshold.
    /// </summary>
    public float m_smallTextureSize = 0.5f;

    public InfoType m_objectInfo = new InfoType(typeof(UnityEngine.Object));
    public InfoType m_gaoInfo   = new InfoType(typeof(UnityEngine.GameObject));
    public InfoType m_textureInfo = new InfoType(typeof(UnityEngine.Texture));
    public InfoType m_meshInfo = new InfoType(typeof(UnityEngine.Mesh));
    public InfoType m_audioInfo = new InfoType(typeof(UnityEngine.AudioClip));
    public InfoType m_materialInfo = new InfoType(typeof(UnityEngine.Material));
    public InfoType m_animationInfo = new InfoType(typeof(UnityEngine.AnimationClip));
    /// <summary>
    /// This field, m_otherTextures and the type lists below are replaced by new InfoType objects
    /// inside FindAllInfo, so any m_showList value set on the old object is lost.
    /// </summary>
    public InfoType m_textureAtlas = new InfoType(typeof(UnityEngine.Texture));
    public InfoType m_otherTextures = new InfoType(typeof(UnityEngine.Texture));
    public InfoType m_unnamedFile = new InfoType(typeof(UnityEngine.Object));
    public InfoType m_smallFile = new InfoType(typeof(UnityEngine.Object));

    float m_currentTime = 0;



	int m_particleCount = 0;

	string m_atlasInfo = string.Empty;

	/// <summary>
	/// Disabling the component here stops Update from running after the first frame unless another
	/// script enables it again.
	/// </summary>
	void Start() 
    { 
        this.enabled = false; 
        Dbg.LogWarn ("Memory Info Disable!", Dbg.NBLogType.MEMORY_INFO);
    }

    void Update()
    {
        if (m_useRefreshRate)
        {
            m_currentTime += Time.deltaTime;
        }
        // For example, with a rate of 10 and frames 0.02 seconds long, a refresh runs after about
        // 500 frames and the timer restarts from 0; a rate of 0 or less turns the timer off.
        if ((m_currentTime >= m_refreshRate && m_refreshRate > 0) || m_PRINT_MEMORY_INFO)
        { 
            RefreshMemoryInfo();
            m_currentTime = 0;
            m_PRINT_MEMORY_INFO = false;
        }

        if (m_findUISprite)
        {
            FindUISpriteInScene();
            m_findUISprite=false;
        }
    }
   

    /// <summary>
    /// FindAllInfo must run before the ToString calls below, because it rebuilds the lists that the
    /// calls format.
    /// </summary>
    public void RefreshMemoryInfo()
    {
        ClearAllInfo();
        FindAllInfo();

        StringBuilder info = new StringBuilder(" ************ \nHEAP MEMORY : \t\t");
        string heapsize = string.Format("{0:0.00}MB", NBProfiler.HeapSize);
        info.Append(heapsize + "\n");
        info.Append("MANAGED MEMORY :\t\t" + NBProfiler.BytesToMegaByte(GC.GetTotalMemory(false)) + "MB\n");

        info.Append(m_objectInfo.ToString());
        if (m_showGao)
        {
            info.Append(m_gaoInfo.ToString());
        }

        if (m_showTexture)
        {
            info.Append(m_textureInfo.ToString());
        }
        if (m_showMesh)
        {
            // The list flags are set after FindAllInfo has replaced these objects, so they apply
            // to the new lists.
            m_meshInfo.m_showList = m_showMeshList;
            info.Append(m_meshInfo.ToString());
        }
        if (m_showAudio)
        {
            m_audioInfo.m_showList = m_showAudioList;
            info.Append(m_audioInfo.ToString());
        }
        if (m_showMaterial)
        {
            info.Append(m_materialInfo.ToString());
        }
        if (m_showAnim)
        {
            m_animationInfo.m_showList = m_showAnimList;
            info.Append(m_animationInfo.ToString());
        }

        info.Append("\nParticles Count :\t" + m_particleCount + "\n");

        // Both texture splits always show their entry lists when textures are shown.
        if (m_showTexture)
        {
            m_textureAtlas.m_showList = true;
            info.Append("TextureAtlas:\n" + m_textureAtlas.ToString());
            m_otherTextures.m_showList = true;
            info.Append("OtherTextures:\n" + m_otherTextures.ToString() + "\n");
        }

        if (m_showAtlasInfo)
        {
            info.Append("AtlasInfo:\n" + m_atlasInfo + "\n");
        }
        if (m_showUnamedFile)
        {
            info.Append("UnnamedFiles:\n" + m_unnamedFile.ToString() + "\n");
        }
        if (m_showSmallFile)
        {
            info.Append("SmallFiles:\n" + m_smallFile.ToString() + "\n");
        }
        

        Dbg.Log(info.ToString(),Dbg.NBLogType.MEMORY_INFO);
        info = null;
    }


    /// <summary>
    /// Clears all eleven collections; the type lists are replaced later anyway, but m_objectInfo,
    /// m_smallFile and m_unnamedFile are only added to and would otherwise grow with every refresh.
    /// </summary>
    void ClearAllInfo()
    {
        m_objectInfo.ClearInfo();
        m_gaoInfo.ClearInfo();
        m_textureInfo.ClearInfo();
        m_meshInfo.ClearInfo();
        m_audioInfo.ClearInfo() ;
        m_materialInfo.ClearInfo();
        m_animationInfo.ClearInfo();
        m_textureAtlas.ClearInfo();
        m_otherTextures.ClearInfo();
        m_unnamedFile.ClearInfo();
        m_smallFile.ClearInfo();
    }
    //filterSize>0 Filter the Infos by size(MB)
    InfoType GetInfosFrom<T>(ref UnityEngine.Object[] _objects,string _pattern=""
        ,bool _usefilterFlags=false,bool _inclusivePattern=true,float _filterSize=-1)
    {
        // Builds a new InfoType and leaves the stored fields unchanged. When _usefilterFlags is
        // true, it drops objects that have no name or whose size in MB is below _filterSize. When
        // _pattern is set, it keeps only the names that contain the pattern (inclusive) or only
        // those that do not (exclusive).
        InfoType infoType = new InfoType(typeof(T));
        //without a given size, the small file size is used as filter
        if (_filterSize < 0)
        {
            // The size filter is used only when _usefilterFlags is true, so the default affects
            // only filtered calls.
            _filterSize = m_smallFileSize;
        }
        foreach (UnityEngine.Object obj in _objects)
        {
            int runtimesize = NBProfiler.GetRuntimeMemorySize(obj);
            string name = obj.name;
            if (_usefilterFlags)
            {
                if (NBProfiler.BytesToMegaByte(runtimesize) < _filterSize)
                {
                    continue;
                }
                if (name == string.Empty)
                {
                    continue;
                }
            }

            if (_pattern != string.Empty)
            {
                // Only the object name is lowercased before the match, so the pattern "atlas"
                // matches a texture named "UI_Atlas_Main".
                if(!name.ToLower().Contains(_pattern)&& _inclusivePattern)
                {
                    continue;
                }
                if(name.ToLower().Contains(_pattern) && !_inclusivePattern)
                {
                    continue;
                }
            }

            Info info = new Info();
            info.name = obj.name;
            info.size = runtimesize;
            // This depends on FindAllInfo having filled m_objectInfo first; if it is empty, no
            // record is flagged.
            if (m_objectInfo.IncludeName(info.name)) info.isInObject = true;
            infoType.AddInfo(info);
        }

        return infoType;
    }

    /// <summary>
    /// Rebuilds m_atlasInfo with one line per sprite that has an atlas; when atlas info is hidden,
    /// the previous text stays.
    /// </summary>
    void FindAtlasInfo()
    {
        if (!m_showAtlasInfo) return;
        // Resources.FindObjectsOfTypeAll also returns inactive and non-scene objects, so this can
        // list sprites that are not in the open scene.
        UISprite[] sps = Resources.FindObjectsOfTypeAll(typeof(UISprite)) as UISprite[];


        StringBuilder info=new StringBuilder();
        foreach (UISprite sp in sps)
        {
            if (sp == null || sp.atlas == null) continue;

            info.Append(sp.atlas.name);
            info.Append("\t\tgao: ");//Sample:   atlas : A_X4_X01   gao: PictureMaterial    root:abc    
            info.Append(sp.gameObject.name);
            info.Append("\t\troot: ");
            info.Append(sp.transform.root.name);
            info.Append("\n");
        }
        
        m_atlasInfo = info.ToString();
        info = null;
    }


    /// <summary>
    /// Unlike GetInfosFrom, it returns the objects themselves; a negative _filterSize returns
    /// everything found, including unnamed objects.
    /// </summary>
    public List<T> FindAll<T>(float _filterSize=-1) where T :UnityEngine.Object
    {
        T[] objs = Resources.FindObjectsOfTypeAll(typeof(T)) as T[];
        if (_filterSize < 0)
        {
            return new List<T>(objs);
        }
        List<T> rets = new List<T>();
        foreach (T obj in objs)
        {
            int runtimesize = NBProfiler.GetRuntimeMemorySize(obj);
            string name = obj.name;
            if (NBProfiler.BytesToMegaByte(runtimesize) < _filterSize)
            {
                continue;
            }
            if (name == string.Empty)
            {
                continue;
            }
            rets.Add(obj);
        }
        return rets;
    }

    /// <summary>
    /// An object can land in both m_smallFile and m_unnamedFile, because the two checks are
    /// independent.
    /// </summary>
    void FindAllInfo()
    {
        UnityEngine.Object[] objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
        foreach (UnityEngine.Object obj in objects)
        {
            Info info = new Info();
            info.name = obj.name;
            info.size = 0;
            info.size = NBProfiler.GetRuntimeMemorySize(obj);

            m_objectInfo.AddInfo(info);
            // With the default 0.1 MB, an object measuring 0.05 MB is listed as small.
            if (NBProfiler.BytesToMegaByte(info.size) < m_smallFileSize)
            {
                m_smallFile.AddInfo(info);
            }
            if (obj.name == string.Empty)
            {
                m_unnamedFile.AddInfo(info);
            }
        }

        // The per-type lists below are built without size or name filters, so they contain every
        // loaded object of that type.
        if (m_showGao)
        {
            UnityEngine.Object[] _objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.GameObject));

            m_gaoInfo = GetInfosFrom<GameObject>(ref _objects);
        }

        if (m_showTexture)
        {
            // Atlas text is gathered only when textures are shown, even though a separate flag
            // controls whether the text is printed.
            FindAtlasInfo();
            UnityEngine.Object[] _objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Texture));

            m_textureInfo = GetInfosFrom<UnityEngine.Texture>(ref _objects);

            // Inclusive match with no size filter: every texture whose name contains "atlas".
            m_textureAtlas = GetInfosFrom<UnityEngine.Texture>(ref _objects,"atlas");
            // The exclusive match takes the remaining textures, dropping unnamed ones and those
            // below m_smallTextureSize; with the default, a 0.3 MB texture is left out.
            m_otherTextures = GetInfosFrom<UnityEngine.Texture>(ref _objects, "atlas", true, false,m_smallTextureSize);
        }
        if (m_showMesh)
        {
            UnityEngine.Object[] _objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Mesh));

            m_meshInfo = GetInfosFrom<UnityEngine.Mesh>(ref _objects);
        }
        if (m_showAudio)
        {
            UnityEngine.Object[] _objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.AudioClip));

            m_audioInfo = GetInfosFrom<UnityEngine.AudioClip>(ref _objects);
        }
        if (m_showMaterial)
        {
            UnityEngine.Object[] _objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Material));

            m_materialInfo = GetInfosFrom<UnityEngine.Material>(ref _objects);
        }
        if (m_showAnim)
        {
            UnityEngine.Object[] _objects = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.AnimationClip));

            m_animationInfo = GetInfosFrom<UnityEngine.AnimationClip>(ref _objects);
        }

        // Adds the live particle counts of every particle system, including inactive ones returned
        // by FindObjectsOfTypeAll.
        m_particleCount = 0;
        ParticleSystem[] particles = Resources.FindObjectsOfTypeAll(typeof(ParticleSystem)) as ParticleSystem[];
        foreach (ParticleSystem p in particles)
        {
            m_particleCount += p.particleCount;
        }

    }

   



//Tool Func********************
   void FindUISpriteInScene()
    {
        // FindObjectsOfType returns only active loaded objects, so unlike FindAtlasInfo this lists
        // sprites in the running scene, including those without an atlas.
        UISprite[] sps = FindObjectsOfType(typeof(UISprite)) as UISprite[];

        StringBuilder info = new StringBuilder();
        info.AppendLine(" FindInScene Type : " + typeof(UISprite).ToString());
        foreach (UISprite sp in sps)
        {
            info.Append(sp.name);
            if (sp.atlas != null)
            {
                info.Append("\t\tatlas: ");
                info.Append(sp.atlas.name);
            }
            info.Append("\t\tgao: ");//Sample:   atlas : A_X4_X01   gao: PictureMaterial    root:abc    
            info.Append(sp.gameObject.name);
            info.Append("\t\troot: ");
            info.Append(sp.transform.root.name);
            info.Append("\n");
        }
        
        Dbg.Log(info.ToString(), Dbg.NBLogType.MEMORY_INFO);

    }


    /// <summary>
    /// Generic form of the sprite search for any MonoBehaviour type, logging the name, the
    /// GameObject name and the root name.
    /// </summary>
    void FindInScene<T>() where T : MonoBehaviour
    {
        T[] objs = FindObjectsOfType(typeof(T)) as T[];

        StringBuilder info = new StringBuilder();
        info.AppendLine(" FindInScene Type : " + typeof(T).ToString());
        foreach (T obj in objs)
        {
            info.Append(obj.name);
            if (obj.gameObject != null)
            {
                info.Append("\t\tgao: ");//Sample:   atlas : A_X4_X01   gao: PictureMaterial    root:abc    
                info.Append(obj.gameObject.name);
            }

            // The root of a top-level object is its own transform, so its own name is printed as
            // the root.
            if (obj.transform != null && obj.transform.root != null)
            {
                info.Append("\t\troot: ");
                info.Append(obj.transform.root.name);
            }
            info.Append("\n");
        }
        
        Dbg.Log(info.ToString(), Dbg.NBLogType.MEMORY_INFO);

    }


}
