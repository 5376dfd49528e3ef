/*
 * Cycles every background sprite under the chosen objects through all sprites of one atlas, using
 * on-screen Next and Previous buttons.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemTextureCompression : MonoBehaviour
{
	public GameObject[] m_objectToSwap;
	private List<UISprite> m_imagesList;
	private List<string> m_spriteList;
	private int m_spriteIndex;
	private string m_selectedTexture = string.Empty;

	private void Start()
	{
		m_spriteIndex = 0;
		m_imagesList = new List<UISprite>();
		foreach(GameObject go in m_objectToSwap)
		{
			// Passing true includes inactive children, and the name test ignores case, so
			// "Background" matches too.
			UISprite[] imageList = go.GetComponentsInChildren<UISprite>(true);
			foreach(UISprite image in imageList)
			{
				if(image.name.ToLower().Contains("background"))
				{
					m_imagesList.Add(image);
				}
			}
		}

		// The sprite names come from the first collected sprite's atlas and are applied to every
		// collected sprite.
		m_spriteList = m_imagesList[0].atlas.GetListOfSprites();
	}

	private void ShowImage()
	{
		m_selectedTexture = m_spriteList[m_spriteIndex];
		foreach(UISprite image in m_imagesList)
		{
			image.spriteName = m_selectedTexture;
		}
	}

	private void OnGUI()
	{
		GUILayout.Space(50);
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Next Texture",  GUILayout.Width(120), GUILayout.Height(60)))
		{
			// Wraps around, so with 10 sprites Next from 9 returns to 0 and Previous from 0 goes
			// to 9.
			m_spriteIndex ++;
			if(m_spriteIndex >= m_spriteList.Count)
			{
				m_spriteIndex = 0;
			}
			ShowImage();
		}

		if(GUILayout.Button("Previous Texture",  GUILayout.Width(120), GUILayout.Height(60)))
		{
			m_spriteIndex --;
			if(m_spriteIndex < 0)
			{
				m_spriteIndex = m_spriteList.Count - 1;
			}
			ShowImage();
		}
		GUILayout.Label(m_selectedTexture, GUILayout.Width(120), GUILayout.Height(60));
		GUILayout.EndHorizontal();
	}
}
