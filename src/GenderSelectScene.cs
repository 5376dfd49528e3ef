/*
 * Lets the player pick a gender once. If a gender is already stored, the scene leaves at Start;
 * otherwise the first click saves the choice and loads SystemInit.
 */
using UnityEngine;

public class GenderSelectScene : MonoBehaviour {
	
	public GameObject[] m_selections;
	
	void Start() {
		if(SingletonComponent<SaveData>.Instance.GameData.IsGenderChosen()) {
			Exit();
		}
	}
	
	void OnClick(GameObject p_go) {
		Dbg.Log(p_go.name, Dbg.NBLogType.COMMON_LOG);
		
		// Element 0 means male and element 1 means female; any other clicked object still saves
		// and exits without setting a gender.
		if(p_go == m_selections[0]) {
			SingletonComponent<SaveData>.Instance.GameData.SetMale(true);
		} else if(p_go == m_selections[1]) {
			SingletonComponent<SaveData>.Instance.GameData.SetMale(false);
		}
		
		SingletonComponent<SaveData>.Instance.SaveDataToPlayerPrefs();
		Exit();
	}
	
	void Exit() {
		Application.LoadLevel("SystemInit");
	}
}
