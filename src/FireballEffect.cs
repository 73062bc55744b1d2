/*
 * Deals a defense-reduced physical hit, then applies a 2-turn Burn buff sourced from the caster.
 */
using UnityEngine;

/// <summary>
/// 火球术 - 物理伤害 + 引燃（目标获得2回合灼烧状态）
/// </summary>
public class FireballEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // 物理伤害：AD + 攻击
        int physicalDamage = Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        EffectUtils.ApplyDamageToTarget(target, physicalDamage, false, caster.seatId);

        // 引燃：施加2回合灼烧
        Debug.Log($"[FireballEffect] Applying Burn buff to seat {target.seatId}, BuffManager.Instance={BuffManager.Instance}");
        // The buff is applied whether the hit was blocked, absorbed or 0. It is BuffType.Burn, not
        // the Burning type that TryApplyBurning checks.
        BuffManager.Instance?.ApplyBuff(
            target.seatId,
            BuffType.Burn,
            1,       // 灼烧强度（标记值）
            2,       // 持续2回合
            caster.seatId,
            0,
            0
        );

        caster.ShowSkillTip($"火球术！造成{physicalDamage}点物理伤害，引燃2回合");
    }
}
