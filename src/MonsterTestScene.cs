/*
 * Prepares a monster test scene at start. It first initialises the parameter manager, then loads
 * each listed monster sound playlist, then the general, menu, title and base playlists, all
 * through the shared sound manager.
 */
using UnityEngine;

public class MonsterTestScene : MonoBehaviour {
		
	private void Start () {
		
		SingletonComponent<ParameterManager>.Instance.InitManager();
		
		string[] monsterPlaylists = {"PlayList_Mob01","PlayList_Mob03","PlayList_Mob05","PlayList_Mob06","PlayList_Mob07",
			"PlayList_Mob08","PlayList_Mob09","PlayList_Mob10","PlayList_Mob11","PlayList_Mob12","PlayList_Mob13","PlayList_Mob15"};
		
		foreach(string monsterPlaylist in monsterPlaylists){
			SingletonComponent<SoundManager>.Instance.LoadMonsterSoundPlayList(monsterPlaylist);
		}
		
		SingletonComponent<SoundManager>.Instance.LoadPlayList("PlayList_LevelGeneral");
		SingletonComponent<SoundManager>.Instance.LoadPlayList("PlayList_Menu");
		SingletonComponent<SoundManager>.Instance.LoadPlayList("PlayList_Title");
		SingletonComponent<SoundManager>.Instance.LoadPlayList("Playlists");
	}
}
