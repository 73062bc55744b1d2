/*
 * Skill effect that requests two draws for the caster's client and starts the cooldown.
 */
using UnityEngine;

/// <summary>
/// 那里根本没有桃花：摸两张牌
/// </summary>
public class NoPeachesEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // Without a deck manager no cards are drawn, but the cooldown and tip still happen.
        if (SharedDeckManager.Instance != null)
        {
            SharedDeckManager.Instance.RequestDrawCardForPlayer(caster.OwnerClientId, 2);
        }

        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("那里根本没有桃花！再抽两张牌也没有。");
    }
}
