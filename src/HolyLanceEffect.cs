/*
 * Sends a defense-reduced physical hit to every living enemy. The chosen target is not used.
 */
using UnityEngine;

/// <summary>
/// 第60卡 - 圣枪洗礼
/// 费用：20 | 对所有敌方发动AD+攻击 - DEF的物理攻击
/// </summary>
public class HolyLanceEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        foreach (var enemy in caster.GetAllEnemies())
        {
            if (enemy.currentHealth.Value > 0)
            {
                // Each enemy's own Def is subtracted, and each hit runs separately with its own
                // confusion roll, block and thorns.
                int damage = Mathf.Max(0, card.ad + caster.currentAtk - enemy.currentDef);
                EffectUtils.ApplyDamageToTarget(enemy, damage, false, caster.seatId);
            }
        }
        caster.ShowSkillTip("圣枪洗礼！对所有敌人造成伤害");
    }
}
