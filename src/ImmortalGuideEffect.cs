/*
 * Deals a defense-reduced physical hit and asks the shared deck to draw one card for the caster's
 * client. If the caster holds Afterimage, it is spent on one extra hit.
 */
using UnityEngine;

/// <summary>
/// 仙人指路 - 1物理伤害，摸1张牌
/// </summary>
public class ImmortalGuideEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // 造成物理伤害：AD + 攻击 - 目标防御
        int damage = Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        EffectUtils.ApplyDamageToTarget(target, damage, false, caster.seatId);

        // 摸1张牌
        if (SharedDeckManager.Instance != null)
        {
            // The draw is requested by OwnerClientId, not seat, and is skipped when no deck
            // manager exists.
            SharedDeckManager.Instance.RequestDrawCardForPlayer(caster.OwnerClientId, 1);
        }

        // 残影特例：如果施法者有残影，额外对一个其他目标造成物理伤害并消耗残影
        if (BuffManager.Instance?.HasBuff(caster.seatId, BuffType.Afterimage) == true)
        {
            // The bonus goes to the first living enemy other than the main target, in
            // GetAllEnemies order, with that enemy's own Def subtracted.
            foreach (var enemy in caster.GetAllEnemies())
            {
                if (enemy != target && enemy.currentHealth.Value > 0)
                {
                    int bonusDamage = Mathf.Max(0, card.ad + caster.currentAtk - enemy.currentDef);
                    EffectUtils.ApplyDamageToTarget(enemy, bonusDamage, false, caster.seatId);
                    caster.ShowSkillTip($"仙人指路！{damage}物理伤害，消耗残影对额外目标造成{bonusDamage}点物理伤害");
                    break;
                }
            }
            // Afterimage is removed even when no second enemy was found, and in that case no tip
            // is shown.
            BuffManager.Instance.RemoveBuff(caster.seatId, BuffType.Afterimage);
        }
        else
        {
            caster.ShowSkillTip($"仙人指路！{damage}物理伤害，摸1张牌");
        }
    }
}
