/*
 * Skill effect that resets the caster's first skill cooldown on both the player and its combat
 * unit, heals up to 1 HP, adds one Afterimage buff, then starts this skill's own cooldown.
 */
using UnityEngine;

/// <summary>
/// 见影：刷新影役CD、HP+1、自己获得1层「残影」
/// </summary>
public class JianYingEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // 刷新影役CD
        caster.skillCooldowns[0] = 0;
        // The combat unit keeps its own cooldown array, so slot 0 is cleared there too and the
        // action panel refreshed. A missing unit is skipped.
        CombatUnit unit = CombatUnit.GetBySeatId(caster.networkSeatId.Value);
        if (unit != null)
        {
            unit.currentCooldowns[0] = 0;
            if (unit.myActionPanel != null) unit.myActionPanel.RefreshDynamicState();
        }

        // HP+1
        int healed = Mathf.Min(1, caster.maxHealth.Value - caster.currentHealth.Value);
        if (healed > 0)
        {
            caster.currentHealth.Value += healed;
            EffectUtils.RecordHealing(caster.networkSeatId.Value, healed);
            EffectUtils.SyncHPShare(caster, healed);
        }

        // 自己获得1层「残影」
        BuffManager.Instance?.ApplyBuff(caster.networkSeatId.Value, BuffType.Afterimage, 1, 1, 0, 0);
        EffectUtils.SyncToCombatUnit(caster);

        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip($"见影！影役CD已刷新，HP+{healed}，获得残影");
    }
}
