/*
 * Timed buff that, when applied, removes a fixed list of debuffs and chant markers from its owner
 * and shows a tip; it loses one turn at each turn start.
 */
using UnityEngine;

public class UnstoppableBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
        TickDown();
    }

    public override void OnApplied(NetworkPlayer owner)
    {
        // Weak is not in this list, so it survives. Removing a Chanted marker makes the matching
        // chant fail its active check.
        var negativeTypes = new BuffType[] {
            BuffType.Burn,
            BuffType.Burning,
            BuffType.Poison,
            BuffType.Stun,
            BuffType.Confusion,
            BuffType.HPShare,
            BuffType.Bottom,
            BuffType.WuDingChanted,
            BuffType.YingHuangChanted,
            BuffType.RequiemChanted,
            BuffType.YanLv2Chanted,
            BuffType.YanLv3Chanted
        };

        foreach (var type in negativeTypes)
        {
            // Each type is checked before removal, so only types actually present are removed.
            if (BuffManager.Instance?.HasBuff(owner.seatId, type) == true)
            {
                BuffManager.Instance.RemoveBuff(owner.seatId, type);
            }
        }

        owner.ShowSkillTip("霸体！清除负面状态，免疫负面效果");
    }

    public override void OnRemoved(NetworkPlayer owner)
    {
    }
}
