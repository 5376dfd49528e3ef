/*
 * Holds a set of models and can show one at a time: ShowSelected activates the model at the
 * selected index modulo the array length and deactivates the rest.
 */
using UnityEngine;

public class SwapModels : MonoBehaviour
{
	public GameObject[] m_models;
	private GameObject m_selectedGao;
	private int m_selectedIndex;
	
	private void Start ()
	{
		m_selectedIndex = 0;
		// An empty m_models array throws here.
		m_selectedGao = m_models[0];
	}
	
	private void ShowSelected ()
	{
		for(int i=0; i<m_models.Length; i++)
		{
			int index = m_selectedIndex % m_models.Length;
			if (index == i)
			{
				m_models[index].SetActiveRecursively(true);
				m_selectedGao = m_models[index];
			}
			else
			{
				m_models[i].SetActiveRecursively(false);
			}
		}
	}
}
