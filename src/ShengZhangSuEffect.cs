/*
 * Puts a Top buff on the caster and a Bottom buff on the chosen target, with the caster's seat
 * recorded as its source. A null target shows a tip and returns before either buff is applied.
 */
using UnityEngine;

/// <summary>
/// 生长素：
/// - 自身（施放者）施加 Top（趴下）
/// - 选定目标（敌方）施加 Bottom（无法攻击施放者）
/// 
/// 执行目标：
/// - target = 玩家选定的敌方单位
/// - 若 target 为空，则提示并返回
/// </summary>
public class ShengZhangSuEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // This branch tells the caster why nothing happened, instead of returning silently.
        if (target == null)
        {
            caster.ShowSkillTip("需要选择一名敌方单位");
            return;
        }

        // 自身趴下
        BuffManager.Instance?.ApplyBuff(
            caster.seatId,
            BuffType.Top,
            1,
            1,
            0,
            0
        );

        // 对目标施加无法攻击（Bottom）
        BuffManager.Instance?.ApplyBuff(
            target.seatId,
            BuffType.Bottom,
            1,
            1,
            caster.seatId,  // casterSeatId
            0,
            0
        );

        caster.ShowSkillTip($"生长素！{target.RoleName}无法攻击你");
    }
}
