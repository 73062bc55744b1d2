/*
 * Deals a defense-reduced physical hit, then heals the caster by the card's heal plus AP, capped
 * at missing HP.
 */
using UnityEngine;

/// <summary>
/// 第44卡 - 细雪
/// 费用：16 | 伤害：AD+攻击-防御的物理伤害 + 回复heal+AP的HP（自己）
/// </summary>
public class LightSnowEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;
        
        // 造成物理伤害：AD + 攻击 - 目标防御
        int physicalDamage = Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        EffectUtils.ApplyDamageToTarget(target, physicalDamage, false, caster.seatId);
        
        // 自己回复heal+AP的HP
        int healAmount = Mathf.Min(card.heal + caster.currentAp, caster.maxHealth.Value - caster.currentHealth.Value);
        // Heal 2 and AP 1 with 2 HP missing give 2. At full health the heal is 0; it is still
        // recorded, while SyncHPShare returns at once on a zero delta.
        caster.currentHealth.Value += healAmount;
        EffectUtils.RecordHealing(caster.seatId, healAmount);
        EffectUtils.SyncHPShare(caster, healAmount);
        EffectUtils.SyncToCombatUnit(caster);
        
        caster.ShowSkillTip($"细雪！造成{physicalDamage}点物理伤害，回复{healAmount}点HP");
    }
}
