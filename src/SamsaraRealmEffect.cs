/*
 * Flips a coin. On success, it deals card.ap plus caster AP minus target magic defense as magic
 * damage. On failure, the caster loses 1 plus AP in HP directly.
 */
using UnityEngine;

/// <summary>
/// 【轮回乐园】50%概率触发：
/// - 成功：1-d + 施放者AP 的法术伤害对1名敌方单位
/// - 失败：自身受到 1 + 施法者AP 的法术伤害
/// </summary>
public class SamsaraRealmEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // Random.value lies in [0, 1], so success is roughly 50%.
        bool success = UnityEngine.Random.value < 0.5f;

        if (success)
        {
            int magicDmg = Mathf.Max(0, card.ap + caster.currentAp - target.currentMDef);
            EffectUtils.ApplyMagicDamage(target, magicDmg, caster.seatId);
            caster.ShowSkillTip($"恭喜你赌对了！造成{magicDmg}点法术伤害");
        }
        else
        {
            // Subtracted straight from HP, so shield and magic defense have no effect. Reaching 0
            // clamps HP and triggers death.
            int selfDmg = 1 + caster.currentAp;
            caster.currentHealth.Value -= selfDmg;
            if (caster.currentHealth.Value <= 0)
            {
                caster.currentHealth.Value = 0;
                GameEvents.TriggerDeath(caster);
            }
            EffectUtils.SyncToCombatUnit(caster);
            caster.ShowSkillTip($"很遗憾，你赌输了。自身受到{selfDmg}点法术伤害");
        }
    }
}
