/*
 * Sets a target under 5 HP straight to 0 and costs the caster the HP the target had. IsValidTarget
 * gives the selection rule, and Execute checks it again.
 */
using UnityEngine;

/// <summary>
/// 第55卡 - 秒杀秘技（仅HP低于5的玩家可被选为目标）
/// 费用：46 | 消灭目标，自己受到目标HP值的真实伤害
/// </summary>
public class InstantKillEffect : ICardEffect, IValidatableTarget
{
    public bool IsValidTarget(NetworkPlayer caster, NetworkPlayer target)
    {
        return target != null && target.currentHealth.Value < 5;
    }

    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;
        
        // 仅HP低于5的玩家可被选为目标
        if (target.currentHealth.Value >= 5)
        {
            return;
        }

        // 1. 目标HP直接归零
        int targetHpBeforeKill = target.currentHealth.Value;
        // This bypasses immunity, block, shields and the damage events, and no death event is
        // raised here.
        target.currentHealth.Value = 0;

        // 记录秒杀秘技造成的伤害（用于伤害统计）
        CombatRecord.RecordDamage(caster.seatId, targetHpBeforeKill, DamageType.Real);
        EffectUtils.SyncToCombatUnit(target);

        // 2. 施法者自伤（目标倒下前的HP值，真实伤害）
        caster.currentHealth.Value -= targetHpBeforeKill;
        // With the target at 3 HP and the caster at 10, the caster drops to 7. A caster at 2
        // clamps to 0, yet HPShare below still spreads the full 3.
        if (caster.currentHealth.Value < 0) caster.currentHealth.Value = 0;

        // 记录自伤真实伤害
        CombatRecord.RecordDamageTaken(caster.seatId, targetHpBeforeKill);
        // 注：HPShare 可能也会扩散此伤害
        EffectUtils.SyncHPShare(caster, -targetHpBeforeKill);
        
        EffectUtils.SyncToCombatUnit(caster);

        caster.ShowSkillTip($"来头的秒杀秘技！消灭目标，自身受到{targetHpBeforeKill}点真实伤害");
    }
}
