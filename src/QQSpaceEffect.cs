/*
 * Skill effect that picks a client-side discard mode from the caster's domain flag, which the
 * domain expansion skill sets, then starts the cooldown.
 */
using UnityEngine;

/// <summary>
/// QQ空间：未展开领域 → 弃2张牌；已展开领域 → 弃1张牌回1费
/// </summary>
public class QQSpaceEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // This method changes no cards or mana itself. It only chooses which client RPC to send.
        if (caster.domainActive.Value)
        {
            // 已展开领域：弃1张回1费
            caster.EnterSkillDiscardModeClientRpc();
            caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
            caster.ShowSkillTip("领域已展开，弃1张牌，回1点法力");
        }
        else
        {
            // 未展开领域：弃2张，回1点法力并摸1张
            caster.EnterQQSpaceDiscardModeClientRpc();
            caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
            caster.ShowSkillTip("未展开领域：选择2张手牌弃掉");
        }
    }
}
