public class WarStompEffect : ICardEffect
{
    /// <summary>
    /// Hits every living player, including the caster and allies. Each is hit for card AD plus
    /// caster attack, minus that player's own defence.
    /// </summary>
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        var allPlayers = NetworkPlayer.GetAllPlayers();
        foreach (var player in allPlayers)
        {
            // Null entries and players already at 0 HP are skipped.
            if (player != null && player.currentHealth.Value > 0)
            {
                int damage = UnityEngine.Mathf.Max(0, card.ad + caster.currentAtk - player.currentDef);
                EffectUtils.ApplyDamageToTarget(player, damage, false, caster.seatId);
            }
        }
        caster.ShowSkillTip($"战争践踏！对场上所有单位造成伤害");
    }
}
