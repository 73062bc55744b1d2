/// <summary>
/// Permanently raises the caster's base defence by the card's armor value and syncs it to everyone.
/// The target is not used.
/// </summary>
public class WarGodBodyEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // 增加防御力
        caster.baseDef += card.armor;
        EffectUtils.SyncToCombatUnit(caster);
        caster.SyncCombatStatsToAll();
        caster.ShowSkillTip($"战神之躯！防御力+{card.armor}");
    }
}
