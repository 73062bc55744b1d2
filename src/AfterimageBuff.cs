/*
 * Timed buff that loses one turn at each turn start and shows a tip to its owner when applied.
 */
using UnityEngine;

public class AfterimageBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
        TickDown();
    }

    public override void OnApplied(NetworkPlayer owner)
    {
        owner.ShowSkillTip("获得残影状态！");
    }
}
