/*
 * Gives the target one stack of Silence for one turn, sourced from the caster's seat, then shows
 * tips to both the caster and the target.
 */
using UnityEngine;

/// <summary>
/// 尸鬼封尽：
/// - 施放后，目标玩家获得沉默状态（持续1回合），无法使用技能
/// </summary>
public class ShiGuiFengJinEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // A null target returns with no buff and no tips.
        if (target == null) return;

        BuffManager.Instance?.ApplyBuff(
            target.networkSeatId.Value,
            BuffType.Silence,
            1,  // stackCount
            1,  // duration
            caster.networkSeatId.Value,  // casterSeatId
            0,
            0
        );

        caster.ShowSkillTip($"尸鬼封尽！{target.RoleName} 无法使用技能");
        target.ShowSkillTip("你被沉默了，无法使用技能！");
    }
}
