/*
 * Gives the caster one CostHalf buff, with the caster's own seat recorded as its source, then
 * shows a tip.
 */
using UnityEngine;

/// <summary>
/// 女神之泪：
/// - 下一张牌费用减半
/// </summary>
public class NvShenZhiLeiEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // A null caster returns before any buff is applied.
        if (caster == null) return;

        BuffManager.Instance?.ApplyBuff(
            caster.networkSeatId.Value,
            BuffType.CostHalf,
            1,
            0,  // duration
            caster.networkSeatId.Value,
            0,
            0
        );

        caster.ShowSkillTip("女神之泪！下一张牌费用减半");
    }
}
