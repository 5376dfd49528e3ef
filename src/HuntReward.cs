/*
 * Collects a hunt's reward currency amount and inventory items, and Clear resets both for reuse.
 */
using System.Collections.Generic;
using Models;

public class HuntReward
{
    public int m_rewardIgc = 0;
    public List<ServerInventoryItem> m_invItems = new List<ServerInventoryItem>();
    public void Clear()
    {
        m_rewardIgc = 0;
        m_invItems.Clear();
    }
}
