/*
 * Describes one part of a character and manages the lifetime of the assets it loads from its
 * bundle: a skinned mesh, its bone-name list, a diffuse texture, and optional gacha variants of
 * the mesh and bones. LoadBundle counts its callers. The first call asks the DLC singleton for the
 * bundle, and later calls either queue their callbacks while the download runs or are answered at
 * once. Once the bundle arrives, five asset requests run asynchronously, and each completion
 * handler raises a shared counter until CheckDownloadedSuccess sees all five and drains the queued
 * callbacks. ReleaseAssets undoes LoadBundle and UnLoad undoes the synchronous LoadSync path; each
 * frees or drops assets when the count reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CharacterElement
{
    /// <summary>
    /// Pairs the success and failure delegates of one LoadBundle caller so both can wait in
    /// m_callbackList until the download settles.
    /// </summary>
    struct Callback {
        public LoadCallback downloadCallback;
        public LoadCallback downloadCallbackFailed;
        public Callback(LoadCallback _downloadCallback, LoadCallback _downloadCallbackFailed) {
            downloadCallback = _downloadCallback;
            downloadCallbackFailed = _downloadCallbackFailed;
        }
    }

    //----------------------------------------
    // Public.
    //----------------------------------------
    public delegate void LoadCallback(CharacterElement _element);


    public string name;
    public string category;
    public string textureName;
    public string normalTextureName;
    public string bundleName;
    public string atlasName;
    public string iconName;

    /// <summary>
    /// Set to the DLC singleton on the first LoadBundle call; UnLoadBundle does nothing while it is
    /// still null, e.g. when only LoadSync has been used.
    /// </summary>
    private DLC dlc;

    private bool                m_isLoaded;
    private bool                m_isLoading;
    /// <summary>
    /// Counts holders: each LoadBundle and LoadSync call adds one, ReleaseAssets and UnLoad each
    /// take one off, and InvokeFailedCallbacks takes one off per waiting caller it fails.
    /// </summary>
    private int                 m_nRefCount;
    private string              m_bundlePath;
    /// <summary>
    /// Counts finished asset requests for the current bundle; it is compared with m_objToLoad and
    /// reset to 0 on success or when a required asset fails.
    /// </summary>
    private int                 m_objLoadedCount;
    private GameObject          m_mesh;
    private GameObject          m_gachaMesh;
    private string[]            m_boneNames;
    private string[]            m_gachaBoneNames;
    private Texture             m_texture;
    private AssetBundle         m_assetbundle;

    /// <summary>
    /// Equals the five LoadAssetAsync requests in OnBundleDownloaded; if the number of requests
    /// changes, this value must change too, or CheckDownloadedSuccess never fires or fires early.
    /// </summary>
    static int                  m_objToLoad = 5;

    /// <summary>
    /// FIFO queue of callers waiting on the current download; it is emptied by
    /// InvokeSucceededCallbacks or InvokeFailedCallbacks.
    /// </summary>
    private List<Callback> m_callbackList = new List<Callback>();

    public CharacterElement() {
        name                = string.Empty;
        category            = string.Empty;
        textureName         = string.Empty;
        normalTextureName   = string.Empty;
        bundleName          = string.Empty;
        atlasName           = string.Empty;
        iconName            = string.Empty;
        dlc                 = null;

        m_isLoaded          = false;
        m_isLoading         = false;
        m_objLoadedCount    = 0;
        m_mesh              = null;
        m_boneNames         = null;
        m_gachaMesh         = null;
        m_gachaBoneNames    = null;
        m_texture           = null;
        m_nRefCount         = 0;
    }

    /////////////////////////////////////////////////////////////
    // Bundle Download Callbacks
    private void OnBundleDownloadedFailed(BundleDownloadHandle _handle) {
        // When every holder was a waiting caller, InvokeFailedCallbacks brings the count back to
        // zero, so the next LoadBundle starts a fresh download.
        m_isLoaded = false;
        InvokeFailedCallbacks();
        UnLoadBundle();
        m_bundlePath = null;

        // InvokeFailedCallbacks undoes the increment made by each waiting LoadBundle call.
    }

    /// <summary>
    /// Issues five independent asset requests whose handlers may complete in any order; only the
    /// shared counter decides when loading is done. Mesh, bone names and texture are required,
    /// while the two gacha assets may come back null.
    /// </summary>
    private void OnBundleDownloaded(BundleDownloadHandle _handle) {

        // rendererobject.
        _handle.LoadAssetAsync("rendererobject", typeof(GameObject),    new LoaderCallback(OnMeshDownloaded));

        // bonenames.
        _handle.LoadAssetAsync("bonenames",      typeof(StringHolder),  new LoaderCallback(OnBonesDownloaded));

        // texture.
        _handle.LoadAssetAsync(textureName,      typeof(Texture),       new LoaderCallback(OnTextureDowloaded));

        // gacha model mesh.
        _handle.LoadAssetAsync("gacha", typeof(GameObject), new LoaderCallback(OnGachaModelMeshDownloaded));

        // gacha bones
        _handle.LoadAssetAsync("gachabones", typeof(StringHolder), new LoaderCallback(OnGachaBonesDownloaded));
    }

    // Load Sync (微妙に重くなるけど使用頻度は低い
    public void LoadSync(WWW _www) {
        // Reference Count.
        m_nRefCount++;

        // AssetBundle.
        m_assetbundle = _www.assetBundle;
        m_isLoaded = true;

        // Mesh.
        m_mesh = (GameObject)m_assetbundle.Load("rendererobject", typeof(GameObject));

        // Mesh.
        m_gachaMesh = (GameObject)m_assetbundle.Load("gacha", typeof(GameObject));

        // -------------------------------
        // Bones.
        StringHolder sh = (StringHolder)m_assetbundle.Load("bonenames", typeof(StringHolder));
        // The main bone list is required here: the bundle must contain a bonenames asset for this
        // line to succeed.
        m_boneNames = sh.content;

        // Gacha bones are optional; when they are absent, m_gachaBoneNames keeps its previous
        // value and GetBoneNames falls back to the main list.
        sh = (StringHolder)m_assetbundle.Load("gachabones", typeof(StringHolder));
        if (sh != null) {
            m_gachaBoneNames = sh.content;
        }

        // Texture
        m_texture = (Texture)m_assetbundle.Load(textureName, typeof(Texture));


    }

    private string GetInfo(Object _obj) {
        return _obj.name + "\t\t ";
    }

    /// <summary>
    /// Required asset: a null result resets the counter to 0, so the remaining handlers (at most
    /// four increments) can never reach m_objToLoad, and every waiting caller is failed at once.
    /// </summary>
    private void OnMeshDownloaded(object _asset) {
        if (_asset == null) {
            // Error.
            m_mesh              = null;
            m_objLoadedCount    = 0;
            InvokeFailedCallbacks();
            return;
        }

        ++m_objLoadedCount;
        m_mesh = (GameObject)_asset;
        CheckDownloadedSuccess();
    }

    /// <summary>
    /// Optional asset: the counter advances even on null, so a bundle without a gacha mesh still
    /// completes, and GetMesh falls back to the main mesh.
    /// </summary>
    private void OnGachaModelMeshDownloaded(object _asset) {

        ++m_objLoadedCount;

        if (_asset == null) {
            // error
            m_gachaMesh = null;

        } else {
            m_gachaMesh = (GameObject)_asset;
        }

        CheckDownloadedSuccess();
    }

    /// <summary>
    /// Required like the mesh, with the same reset-and-fail handling.
    /// </summary>
    private void OnBonesDownloaded(object _asset) {
        if (_asset == null) {
            // Error.
            m_boneNames         = null;
            m_objLoadedCount    = 0;
            InvokeFailedCallbacks();
            return;
        }

        ++m_objLoadedCount;
        m_boneNames = ((StringHolder)_asset).content;
        CheckDownloadedSuccess();
    }

    /// <summary>
    /// Optional like the gacha mesh; a null result still counts toward completion.
    /// </summary>
    private void OnGachaBonesDownloaded(object _asset) {
        
        if (_asset == null) {
            m_gachaBoneNames = null;

        } else {
            m_gachaBoneNames = ((StringHolder)_asset).content;
        }

        ++m_objLoadedCount;
        CheckDownloadedSuccess();
    }

    private void OnTextureDowloaded(object _asset) {
        
        // Required like the mesh, with the same reset-and-fail handling.
        if(_asset == null) {
            // Error.
            m_texture           = null;
            m_objLoadedCount    = 0;
            InvokeFailedCallbacks();
            return;
        }

        ++m_objLoadedCount;
        m_texture = (Texture)_asset;
        CheckDownloadedSuccess();
    }


    private void CheckDownloadedSuccess() {
        // Runs after every successful increment; only the handler that brings the count to 5
        // finishes the load.
        if (m_objLoadedCount == m_objToLoad) {

            // The bundle is released before callbacks run, while the loaded mesh, texture and bone
            // arrays stay referenced by this element's fields.
            UnLoadBundle();
            m_isLoaded          = true;
            m_objLoadedCount    = 0;
            InvokeSucceededCallbacks();
        }
    }

    private void InvokeSucceededCallbacks() {
        
        // Each entry is removed only after its call, and Count is re-checked on every pass. A
        // callback that calls LoadBundle while m_isLoading is still true is therefore queued and
        // served in this same loop.
        while (0 < m_callbackList.Count) {
            
            if(m_callbackList[0].downloadCallback != null) {
                m_callbackList[0].downloadCallback(this);
            }

            m_callbackList.RemoveAt(0);
        }

        m_isLoading = false;
    }

    private void InvokeFailedCallbacks() {

        while (0 < m_callbackList.Count) {

            if (m_callbackList[0].downloadCallbackFailed != null) {
                m_callbackList[0].downloadCallbackFailed(this);
            }

            m_callbackList.RemoveAt(0);

            // Undo the increment made by the LoadBundle call that queued this callback.
            if (0 < m_nRefCount) {
                --m_nRefCount;
            }
        }

        m_isLoading = false;
        m_isLoading = false;
    }
    
    // callbacksのdelegateをlistに突っ込んでおく
    public void LoadBundle(LoadCallback _downloadSucceed, LoadCallback _downloadFailed) {
        
        // Post-increment: the test sees the count from before this call, so only the first holder
        // (count 0) starts a download. For example, with a count of 2 the call makes it 3 and
        // takes one of the later branches.
        if (m_nRefCount++ == 0) {

            dlc = SingletonComponent<DLC>.Instance;

            // nullチェック
            if (dlc == null) {
                // Without a DLC instance this caller is failed at once and is not queued.
                if (_downloadFailed != null) {
                    _downloadFailed(this);
                }
                return;
            }

            m_callbackList.Add(new Callback(_downloadSucceed, _downloadFailed));

            m_objLoadedCount    = 0;
            m_isLoaded          = false;
            m_isLoading         = true;
            // Resolves the bundle name to a path, then passes that path as both arguments of the
            // download request; UnLoadBundle uses the same pair.
            m_bundlePath        = dlc.GetAssetBundle(bundleName);

            BundleDownloadHandle bundleHandle;
            bundleHandle        = dlc.GetAssetBundle(m_bundlePath, m_bundlePath, 
                                                     new WWWCallback(OnBundleDownloaded), 
                                                     new WWWCallback(OnBundleDownloadedFailed));
            // A null handle means no request was started, so the failure path runs synchronously
            // and fails the callback queued above.
            if(bundleHandle == null) {
                OnBundleDownloadedFailed(null);
                return;
            }

        } 
        
        else if (m_isLoading) {
            // A download is in flight, so this caller waits with the others.
            m_callbackList.Add(new Callback(_downloadSucceed, _downloadFailed));
        } 
        
        else if (m_isLoaded) {
            
            // Already loaded: the caller is answered immediately without being queued.
            if(_downloadSucceed != null) {
                _downloadSucceed(this);
            }

        } else {

            // Neither loading nor loaded, e.g. the count is above zero but the last download
            // failed; the caller is failed at once.
            if(_downloadFailed != null) {
                _downloadFailed(this); 
            }
        }
    }

    private void UnLoadBundle() {

        if(dlc == null) {
            return;
        }

        // The same path is passed twice, matching the GetAssetBundle request.
        dlc.Unload(m_bundlePath, m_bundlePath, false);
    }

  

    /// <summary>
    /// Destroys a model loaded from a bundle: the renderer's material copy whenever it differs from
    /// the shared one, plus the shared mesh and material only when bDestroySharedResource is set.
    /// DestroyImmediate gets allowDestroyingAssets true because these objects are assets, not scene
    /// instances.
    /// </summary>
    public static void DestroyAssetBundleCharacterModel(GameObject obj, bool bDestroySharedResource = false) {
        // single mesh material.
        SkinnedMeshRenderer meshrenderer = obj.renderer as SkinnedMeshRenderer;
        if (meshrenderer != null) {
            if (bDestroySharedResource && meshrenderer.sharedMesh != null) Object.DestroyImmediate(meshrenderer.sharedMesh, true); // mesh.
            if (meshrenderer.material != null && meshrenderer.material != meshrenderer.sharedMaterial) Object.DestroyImmediate(meshrenderer.material, true); // materials.
            if (bDestroySharedResource && meshrenderer.sharedMaterial != null) Object.DestroyImmediate(meshrenderer.sharedMaterial, true);
        }
        Object.DestroyImmediate(obj, true);
    }

    public void ReleaseAssets() {
        // If it has not been loaded then do nothing.
        if (m_isLoaded == false) {
            // Counterpart of LoadBundle; calls made before loading finishes return without
            // touching the count.
            return;
        }

        // If it's not a member of Bundle,
        Dbg.Assert(0 < m_nRefCount, "Missing reference.");

        // Reference-Count==0 then unload.
        if (--m_nRefCount == 0){

            //--------------------------------
            // Unload Assets.

            // Mesh.
            if (m_mesh != null) {
                // Shared mesh and material are destroyed too, so any mesh obtained earlier through
                // GetMesh is gone; bone arrays are only dropped.
                DestroyAssetBundleCharacterModel(m_mesh, true);
                m_mesh = null;
            }

            // Texture.
            if (m_texture != null) {
                Object.DestroyImmediate(m_texture, true);
                m_texture = null;
            }

            // Bone.
            m_boneNames = null;

            // Gacha Mesh.
            if (m_gachaMesh != null) {
                DestroyAssetBundleCharacterModel(m_gachaMesh, true);
                m_gachaMesh = null;
            }

            // Gacha bones
            m_gachaBoneNames = null;

            m_objLoadedCount = 0;
            // With the count at zero and m_isLoaded false, the next LoadBundle starts a fresh
            // download.
            m_isLoaded = false;
        }
    }

    // Free asset.
    public void UnLoad() {
        // If it has not been loaded then do nothing.
        if (m_isLoaded == false) {
            return;
        }

        // If it's not a member of Bundle,
        Dbg.Assert(0 < m_nRefCount, "Missing reference.");

        // Reference-Count==0 then unload.
        if (--m_nRefCount == 0){

            // Counterpart of LoadSync: references are dropped, and the stored bundle is unloaded
            // with true, which in Unity also destroys every object loaded from it.
            m_mesh          = null;
            m_boneNames     = null;
            m_texture       = null;

            m_assetbundle.Unload(true);
            m_assetbundle = null;

            m_objLoadedCount = 0;
        }

        if (m_nRefCount == 0 && m_assetbundle != null) {
            m_assetbundle.Unload(true);
        }
    }

    public SkinnedMeshRenderer GetSkinnedMeshRenderer() {
        if (m_mesh == null) {
            return null;
        }

        // Each call instantiates a new scene copy of the mesh prefab, which the caller owns and is
        // responsible for destroying; the stored m_mesh is untouched.
        GameObject obj = (GameObject)Object.Instantiate(m_mesh);
        return (SkinnedMeshRenderer)obj.renderer;
    }

    public Texture GetDiffuseTexture() {
        return m_texture;
    }


    public string[] GetBoneNames(bool bGachaMesh = false) {
        // Gacha bones are returned only when asked for and present; otherwise the main list is
        // returned, which is null until loaded.
        if (bGachaMesh && m_gachaBoneNames != null) {
            return m_gachaBoneNames;
        }
        return m_boneNames;
    }

    public Mesh GetMesh(bool bGachaMesh = false) {
        // Same fallback as GetBoneNames; the main mesh must be loaded and carry a
        // SkinnedMeshRenderer for the last line to succeed.
        if (bGachaMesh && m_gachaMesh != null) {
            return (m_gachaMesh.renderer as SkinnedMeshRenderer).sharedMesh;
        }
        return (m_mesh.renderer as SkinnedMeshRenderer).sharedMesh;
    }

	public Vector2 GetTextureScale(){
		// Matching uses a substring of the lowercased category: shoulder and weapon parts get a
		// 4x2 scale, and all others get 2x2.
		string _category = this.category.ToLower();
		
		if (_category.Contains(Equipment.Shoulder) || 
		    _category.Contains(Equipment.Weapon))
		{
			return new Vector2(4f,2f);
			
		}
		else 
		{			
			return new Vector2(2f,2f);
			
		}
	}

	public Vector2 GetTextureOffset(){
		string _category = this.category.ToLower();
		
		// Checks run in this order and the first substring match wins, e.g. a category containing
		// both the shoulder and body markers gets (-2,-1); anything unmatched gets (1,1).
		if (_category.Contains(Equipment.Shoulder)) 
		{			
			return new Vector2(-2f,-1f);
			
		}
		else if (_category.Contains(Equipment.Weapon)) 
		{			
			return new Vector2(-3f,-1f);
			
		}
		// 胴体
		else if (_category.Contains(Equipment.Body)) 
		{			
			return new Vector2(-1f,0f);
			
		}
		// 脚
		else if (_category.Contains(Equipment.Leg)) 
		{			
			return new Vector2(0f,0f);
			
		}
		// 頭
		else if (_category.Contains(Equipment.Head)){			
			return new Vector2(0f,-1f);
			
		}
		
		else 
		{			
			return new Vector2(1f,1f);
			
		}

	}


	public override string ToString ()
	{
		// Tab-separated dump of the serialized names, for logs.
		return string.Format ("[CharacterElement]\t{0}\t\t{1}\t\t{2}\t\t{3}\t\t{4}\t\t{5}", 
		                      name, category, textureName, bundleName, atlasName, iconName);
	}

	
}
