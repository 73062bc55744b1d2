/*
 * Deals a defense-reduced physical hit through EffectUtils, then grants the caster shield equal to
 * the card's DP.
 */
using UnityEngine;

/// <summary>
/// 第45卡 - 无畏冲锋
/// 费用：36 | 伤害：AD+攻击的物理伤害 + 增加DP点护盾
/// </summary>
public class FearlessChargeEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;
        
        // 造成物理伤害：AD + 攻击
        int damage = Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        // AD 2, Atk 3 and target Def 1 send 4. Def 6 sends 0, which ApplyDamageToTarget ignores.
        EffectUtils.ApplyDamageToTarget(target, damage, false, caster.seatId);
        
        // 施法者获得护盾
        caster.currentShield.Value = caster.currentShield.Value + card.dp;
        // The shield is added uncapped, whatever the hit's outcome.
        EffectUtils.SyncToCombatUnit(caster);
        caster.ShowSkillTip($"无畏冲锋！造成{damage}点物理伤害，获得{card.dp}点护盾");
    }
}
