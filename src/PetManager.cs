/*
 * Spawns the player's active pet model and forwards switch-pet requests to Services. CreatePet
 * destroys any existing pet, gets the active pet's prefab path from PetSetup, loads the prefab
 * from Resources and instantiates it. CreateMainMenuPet adds a MainMenuPet component on top of
 * that. SwitchActivePet stores the caller's callbacks and calls one of them when the service
 * answers. It does nothing until Start has fetched the Services instance.
 */
using UnityEngine;

public class PetManager : SingletonComponent<PetManager>
{
    public string currentPetID { get; private set; }
    public GameObject currentPet { get; private set; }

    /// <summary>
    /// Stays null until Start runs, and while it is null SwitchActivePet calls neither callback.
    /// </summary>
    Services m_services = null;
    /// <summary>
    /// Only the latest request's callbacks are kept, so a second call before the first reply
    /// overwrites them.
    /// </summary>
    Callback m_success = null;
    Callback m_fail = null;

    void Awake()
    {
        currentPetID = string.Empty;
        currentPet = null;
    }

    public GameObject CreatePet(PlayerData p_playerData)
    {
        // Any earlier pet is destroyed first, even when no new one gets created.
        if (null != currentPet)
        {
            Destroy(currentPet);
            currentPetID = string.Empty;
        }

        if (p_playerData.HasPet == false)
        {
            return null;
        }

        PetSetup petSetup = PetSetup.Instance;
        if (petSetup != null && p_playerData.details != null)
        {
            string prefabPath = petSetup.GetPetPrefabPath(p_playerData.details.activePet);
            if (string.IsNullOrEmpty(prefabPath))
            {
                return null;
            }

            GameObject petPrefab = Resources.Load(prefabPath) as GameObject;
            if (null == petPrefab)
            {
                return null;
            }

            // Spawned at (0, 1000, 0) with no rotation.
            currentPet = Instantiate(petPrefab, Vector3.up * 1000.0f, Quaternion.identity) as GameObject;
        }

        return currentPet;
    }

    public GameObject CreateMainMenuPet(PlayerData p_playerData)
    {
        // The component is added only when a pet was actually created.
        GameObject petModel = CreatePet(p_playerData);
        if (null != petModel)
        {
            petModel.AddComponent<MainMenuPet>();
        }

        return petModel;
    }

    void Start()
    {
        m_services = SingletonComponent<Services>.Instance;
    }

    /// <summary>
    /// "Earth" and "Nature" map to Nature, "Ice" and "Water" map to Water, and anything
    /// unrecognized maps to Fire. Example: folder "Wolf", element "Ice", rare gives
    /// Pet/Textures/Monsters/Wolf/Wolf_Water_T02.
    /// </summary>
    void ChangeTextureBasedOnElement(GameObject p_petModelGo, string p_petFolder, string p_element, bool p_rare)
    {
        string petElementalPrefix = "Fire";
        switch (p_element)
        {
            case "Earth":
            case "Nature": { petElementalPrefix = "Nature"; break; }
            case "Lightning": { petElementalPrefix = "Lightning"; break; }
            case "Ice":
            case "Water": { petElementalPrefix = "Water"; break; }
            case "Metal": { petElementalPrefix = "Metal"; break; }
            case "Fire":
            default: { petElementalPrefix = "Fire"; break; }
        }

        string TexturePath = "Pet/Textures/Monsters/" + p_petFolder + "/" + p_petFolder;
        TexturePath += "_" + petElementalPrefix;
        if (p_rare == true)
            TexturePath += "_T02";
        else
            TexturePath += "_T01";

        Texture2D newTexture2D = Resources.Load(TexturePath, typeof(Texture2D)) as Texture2D;
        Dbg.Log("[Info] Try to load texture: " + TexturePath, Dbg.NBLogType.PET);
        if (newTexture2D != null)
        {
            // Only the first SkinnedMeshRenderer found gets the texture. Reading .material gives
            // that renderer its own material instance.
            SkinnedMeshRenderer renderer = p_petModelGo.GetComponentInChildren<SkinnedMeshRenderer>();
            if (renderer != null)
            {
                renderer.material.SetTexture("_MainTex", newTexture2D);
            }
            else
            {
                Dbg.LogWarn("[Warn] Cannot find skin mesh renderer in game object: " + p_petModelGo.name, Dbg.NBLogType.COMMON_WARNING);
            }
        }
        else
        {
            Dbg.LogWarn("[Warn] Cannot load texture: " + TexturePath, Dbg.NBLogType.COMMON_WARNING);
        }
    }

    public void SwitchActivePet(string p_petId, Callback p_success = null, Callback p_fail = null)
    {
        if(m_services != null)
        {
            m_success = p_success;
            m_fail = p_fail;
            m_services.SwitchActivePet(m_services.ValladorId, m_services.DeviceId, p_petId, OnSwitchPetSuccess, OnSwitchPetFailed);
        }
    }

    /// <summary>
    /// The handle is ignored; only the stored success callback runs, if one was given.
    /// </summary>
    void OnSwitchPetSuccess(Services.ServiceHandle p_handle)
    {
        if (m_success != null)
        {
            m_success();
        }
    }

    /// <summary>
    /// The error message is not passed on, so callers only learn that the request failed.
    /// </summary>
    void OnSwitchPetFailed(Services.ServiceHandle p_handle, string p_errMsg)
    {
        if (m_fail != null)
        {
            m_fail();
        }
    }
}
