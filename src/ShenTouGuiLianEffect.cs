using UnityEngine;

/// <summary>
/// 神头鬼脸：
/// - 角色 HP +1（最多达到 maxHealth）
/// - 施放者获得 Block 状态
/// - 施放者获得持续 1 回合的 Afterimage 状态
/// </summary>
public class ShenTouGuiLianEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // 1. HP +1（不超过 maxHealth）
        int hpGain = Mathf.Min(1, caster.maxHealth.Value - caster.currentHealth.Value);
        caster.currentHealth.Value += hpGain;

        // 2. 应用 Block 状态
        BuffManager.Instance?.ApplyBuff(
            caster.seatId,
            BuffType.Block,
            1,        // stackCount
            0,        // duration
            0,        // chantType
            0
        );

        // 3. 应用 Afterimage 状态
        BuffManager.Instance?.ApplyBuff(
            caster.seatId,
            BuffType.Afterimage,
            1,        // stackCount
            1,        // duration（1回合）
            0,        // chantType
            0
        );

        caster.ShowSkillTip("神头鬼脸！HP+1，获得格挡和残影");
        EffectUtils.SyncToCombatUnit(caster);
    }
}
