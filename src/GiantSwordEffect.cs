/*
 * Deals a defense-reduced physical hit, then gives the caster one stack of Sharp.
 */
using UnityEngine;

/// <summary>
/// 第56卡 - 巨剑术（血量/HP联动版）
/// 费用：16 | 伤害：AD+攻击的物理伤害 + 获得锋利+1
/// </summary>
public class GiantSwordEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;
        
        // 造成物理伤害：AD + 攻击
        int damage = Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        EffectUtils.ApplyDamageToTarget(target, damage, false, caster.seatId);
        
        // 获得锋利+1
        BuffManager.Instance?.ApplyBuff(
            caster.seatId,
            BuffType.Sharp,
            1,       // (+1)
            0,
            0,
            0
        );
        
        // Sharp is granted even when the hit was blocked or dealt 0, since nothing here depends on
        // the damage call.
        caster.ShowSkillTip($"巨剑术！造成{damage}点物理伤害，获得锋利");
    }
}
