/// <summary>
/// Needs no target. It puts a channelling buff carrying card.ad on the caster and a marker buff on
/// each enemy. No damage is dealt here.
/// </summary>
public class WuDingEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // 施法者获得引导Buff
        BuffManager.Instance?.ApplyBuff(caster.seatId, BuffType.WuDingChanting,
            -1, 1, 2, card.ad);

        // 敌人获得受印Buff
        foreach (var enemy in caster.GetAllEnemies())
        {
            BuffManager.Instance?.ApplyBuff(enemy.seatId, BuffType.WuDingChanted,
                0, 1, 0, 0);
        }

        caster.ShowSkillTip("五丁开山！引导中...");
    }
}
