/*
 * Reads pet data by ID from the "PetSetup" parameter table and builds PetDetails from it. The
 * table is loaded on first use from ParameterManager. The private constructor lets
 * Singleton<PetSetup> create the single instance through reflection.
 */
using UnityEngine;
using Models;

public class PetSetup : Singleton<PetSetup> {
	
	GameObject m_pet;
	NBBinaryFormat m_petSetupCsv;
	
    PetSetup()
	{
	}
	
    public static readonly string PET_SETUP_DB_NAME = "PetSetup";
	
	static readonly string PET_PREFAB = "PREFAB";
	static readonly string PET_NAME = "PET_NAME";
	static readonly string PET_IMAGE = "PET_ICON";
	static readonly string PET_ELEMENT = "PET_ELEMENT";
	
	static readonly string FRAME_START_NAME = "frame_pet_";

	/// <summary>
	/// A missing manager or table is not cached, so each later access tries to load it again.
	/// </summary>
	NBBinaryFormat petSetupCsv {
		get {
			//get it only if it has not been done so
			if (m_petSetupCsv == null) {
				ParameterManager paraMgr = SingletonComponent<ParameterManager>.Instance;
				if(null == paraMgr)
					return null;
				
				m_petSetupCsv = paraMgr.GetParametersFor (PET_SETUP_DB_NAME);
				
				if (m_petSetupCsv == null)
					return null;				
			}
			
			return m_petSetupCsv;
		}
	}
	
	/// <summary>
	/// Returns an empty string when the table cannot be loaded.
	/// </summary>
	public string GetPetPrefabPath(string p_id)
	{
		string retVal = string.Empty;
		
		if(petSetupCsv != null) {
			retVal = petSetupCsv.GetData(p_id, PET_PREFAB);
		}
		
		return retVal;
	}
	
	public string GetImage(string p_id)
	{
		string retVal = string.Empty;
		
		if(petSetupCsv != null) {
			retVal = petSetupCsv.GetData(p_id, PET_IMAGE);
		}
		
		return retVal;
	}
	
	public PetDetails GetPetDetails(string p_id)
	{
		PetDetails retVal = new PetDetails(p_id);
		
		GetExtraInfo(ref retVal);
		
		return retVal;
	}
	
	/// <summary>
	/// A null pet, an empty ID or a missing table leaves the pet unchanged. Otherwise the name,
	/// prefab, icon and frame are read from the ID's row.
	/// </summary>
	public void GetExtraInfo(ref PetDetails p_pet)
	{
		if(null == p_pet) return;
		
		if(string.Empty == p_pet.m_petId)
			return;
		
		if(petSetupCsv == null) {
			return;
		}
		
		string petName = petSetupCsv.GetData(p_pet.m_petId, PET_NAME);
		string prefabPath = GetPetPrefabPath(p_pet.m_petId);
		string imagePath = GetImage(p_pet.m_petId);
		string element = petSetupCsv.GetData(p_pet.m_petId, PET_ELEMENT);
		// The frame sprite name comes from the lowercase element, for example "Fire" gives
		// "frame_pet_fire".
		string framePath = FRAME_START_NAME + element.ToLower();
		
		p_pet.SetExtraInfo(prefabPath, petName, imagePath, framePath);
	}
}
