/*
 * Swaps the team values of the caster and the target, leaving every other player's team as it was.
 */
using UnityEngine;

/// <summary>
/// 回复术士的重来人生 - 阵营互换
/// 对1名敌方单位使用发动，立刻与目标交换阵营。
/// 目标阵营内原有其他成员保持原阵营。
/// </summary>
public class HuiFuShuShiChongLaiRenShengEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null)
        {
            caster.ShowSkillTip("需要选择一名敌方单位");
            return;
        }

        // 交换 casterSeat 和 targetSeat 的阵营
        int casterTeamId = caster.teamId.Value;
        // The caster's team is saved first because it is overwritten. With teams 1 and 2, the
        // caster ends on 2 and the target on 1.
        caster.teamId.Value = target.teamId.Value;
        target.teamId.Value = casterTeamId;
        caster.ShowSkillTip($"回复术士的重来人生！加入{target.RoleName}的阵营");
    }
}
