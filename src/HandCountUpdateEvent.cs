/*
 * Carries a dictionary of hand counts as an event payload, keeping the passed reference.
 */
using System.Collections.Generic;

// 手牌数量更新事件
public class HandCountUpdateEvent
{
    public Dictionary<int, int> HandCounts { get; private set; }

    public HandCountUpdateEvent(Dictionary<int, int> handCounts)
    {
        HandCounts = handCounts;
    }
}
