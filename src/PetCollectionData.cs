/*
 * Holds a reward id, a list of member ids and a hidden flag; Clear empties the id and the list.
 */
using System.Collections.Generic;


public class PetCollectionData
{
	public string m_rewardId = string.Empty;
	public List<string> m_members = new List<string>();
	public bool m_isHidden = false;
    public void Clear()
    {
        //reset
        m_rewardId = string.Empty;
        m_members.Clear();
    }
}
