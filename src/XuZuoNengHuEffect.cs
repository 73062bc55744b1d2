/// <summary>
/// Adds the card's dp to the target's shield with no cap, then syncs the combat unit.
/// </summary>
public class XuZuoNengHuEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;
        target.currentShield.Value += card.dp;
        EffectUtils.SyncToCombatUnit(target);
        caster.ShowSkillTip($"须佐能乎！{target.RoleName} 获得 {card.dp} 点护盾");
    }
}
