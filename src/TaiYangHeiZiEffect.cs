/*
 * For every player, clears the shield and turns any shadow shield into magic damage of twice its
 * value, credited to the shadow shield's caster seat.
 */
using UnityEngine;

/// <summary>
/// 太阳黑子：清空全场护盾，暗影护盾按其数值 × 2 对持有者造成法术伤害。
/// </summary>
public class TaiYangHeiZiEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        foreach (var player in NetworkPlayer.GetAllPlayers())
        {
            player.currentShield.Value = 0;
            if (player.shadowShield > 0)
            {
                int magicDmg = player.shadowShield * 2;
                player.shadowShield = 0;
                // Damage is applied before the source seat is reset to 0. For example, 3 shadow
                // shield deals 6.
                EffectUtils.ApplyMagicDamage(player, magicDmg, player.shadowShieldCasterSeatId);
                player.shadowShieldCasterSeatId = 0;
                player.SyncShadowShieldClientRpc(player.networkSeatId.Value, 0);
            }
            EffectUtils.SyncToCombatUnit(player);
        }

        caster.ShowSkillTip("太阳黑子！清空全场护盾");
    }
}
