/*
 * Skill effect that draws one card, adds 1 temporary attack and syncs combat stats, then starts
 * the cooldown.
 */
using UnityEngine;

/// <summary>
/// 我要当二次元教主：摸一张牌，本回合攻击+1
/// </summary>
public class OtakuPopeEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // 摸一张牌
        if (SharedDeckManager.Instance != null)
        {
            SharedDeckManager.Instance.RequestDrawCardForPlayer(caster.OwnerClientId, 1);
        }

        // 临时+1攻击（本回合）
        caster.temporaryAtk++;
        caster.SyncCombatStatsToAll();

        // 冷却
        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("我要当二次元教主！牌来！加攻击！");
    }
}
