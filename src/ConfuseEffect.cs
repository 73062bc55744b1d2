/*
 * Puts a one-duration Confusion buff on the target's seat, passing the caster's seat to the buff
 * call. Without a target it does nothing.
 */
using UnityEngine;

/// <summary>
/// #38 你寄吧谁啊
/// 让对方陷入混乱
/// 持续1回合
/// </summary>
public class ConfuseEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // #38 你寄吧谁啊：陷入混乱 BUFF（1回合）
        BuffManager.Instance?.ApplyBuff(target.seatId, BuffType.Confusion, 1, 0, caster.seatId, 0, 0);

        caster.ShowSkillTip($"你寄吧谁啊！目标陷入混乱");
    }
}
