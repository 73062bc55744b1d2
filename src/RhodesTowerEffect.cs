/*
 * Skill effect that adds 3 mana to the caster, capped at the mana cap, then starts the cooldown.
 */
using UnityEngine;

/// <summary>
/// 刀客塔：回复3点能量
/// </summary>
public class RhodesTowerEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // 回复3点能量（直接在服务端修改NetworkVariable）
        caster.currentMana.Value = Mathf.Min(caster.currentMana.Value + 3, caster.manaCap.Value);

        // 冷却
        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("刀客塔！回复3点能量");
    }
}
