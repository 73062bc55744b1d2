/*
 * Gives the caster one stack of the Origami buff for one turn, with the caster's own seat as the
 * source, then shows a tip.
 */
using UnityEngine;

/// <summary>
/// 千纸鹤：
/// - 施放者获得Origami状态（持续1回合），每次对敌方角色造成伤害后自动获得1点护盾
/// </summary>
public class QianZhiHeEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // A null caster returns before any buff is applied and before the tip.
        if (caster == null) return;

        BuffManager.Instance?.ApplyBuff(
            caster.networkSeatId.Value,
            BuffType.Origami,
            1,  // stackCount
            1,  // duration（持续1回合）
            caster.networkSeatId.Value,  // casterSeatId
            0,
            0
        );

        caster.ShowSkillTip("千纸鹤！造成伤害时获得护盾");
    }
}
