/// <summary>
/// Adds the card's dp to the target's shield, syncs the combat unit and shows a tip.
/// </summary>
public class YongGanNiuNiuEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;
        target.currentShield.Value += card.dp;
        EffectUtils.SyncToCombatUnit(target);
        caster.ShowSkillTip($"勇敢牛牛！{target.RoleName} 获得{card.dp}点护盾");
    }
}
