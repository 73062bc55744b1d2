/*
 * Applies a 2-turn Elixir buff to the target, with the caster recorded as its source.
 */
using UnityEngine;

/// <summary>
/// 腐败药水 - 目标获得2回合药效
/// </summary>
public class FuBaiYaoShuiEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // 施加2回合药效
        BuffManager.Instance?.ApplyBuff(
            target.networkSeatId.Value,
            BuffType.Elixir,
            1,
            2,       // 持续2回合
            caster.networkSeatId.Value,
            0,
            0
        );

        // Buff seats come from networkSeatId.Value here, where most effects use seatId.
        caster.ShowSkillTip("腐败药水！" + target.RoleName + " 获得药效（HP+1,护盾+1，持续2回合）");
    }
}
