/*
 * Singleton component holding an ambient light colour; Awake switches it off.
 */
using UnityEngine;


public class LevelSetting : SingletonComponent<LevelSetting>
{
	public Color ambientLight = Color.gray;

	void Awake()
	{
		this.enabled = false;
	}


}
