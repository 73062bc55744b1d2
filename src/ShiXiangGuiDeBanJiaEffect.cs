/*
 * Converts the caster's shield and shadow shield into HP, capped at missing health. Both shields
 * are emptied even when part of them is lost to the cap.
 */
using UnityEngine;

/// <summary>
/// 石像鬼的板甲：
/// 将自己的所有护盾（含暗影护盾）转化为HP
///
/// 参数说明：
/// - 无参数
/// - 消耗：全部护盾
/// - 回复：护盾全额（HP+=shield，不得超过最大HP）
/// </summary>
public class ShiXiangGuiDeBanJiaEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        int shield = caster.currentShield.Value;
        int shadowShield = caster.shadowShield;

        if (shield <= 0 && shadowShield <= 0)
        {
            caster.ShowSkillTip("没有护盾可转化");
            return;
        }

        if (shadowShield > 0)
        {
            caster.shadowShield = 0;
            caster.shadowShieldCasterSeatId = 0;
            // Tells clients that the shadow shield is now 0.
            caster.SyncShadowShieldClientRpc(caster.networkSeatId.Value, 0);
        }

        int totalShield = shield + shadowShield;
        // For example, 4 shield plus 2 shadow shield with 3 HP missing gives 3 HP, and both
        // shields go to 0.
        int gained = Mathf.Min(totalShield, caster.maxHealth.Value - caster.currentHealth.Value);

        caster.currentShield.Value = 0;
        caster.currentHealth.Value += gained;
        if (gained > 0)
        {
            EffectUtils.RecordHealing(caster.seatId, gained);
            EffectUtils.SyncHPShare(caster, gained);
        }

        // The tip shows the total shield, not the HP gained, so the two numbers can differ.
        caster.ShowSkillTip($"石像鬼的板甲！护盾{totalShield}转化为{gained}HP");
        EffectUtils.SyncToCombatUnit(caster);
    }
}
