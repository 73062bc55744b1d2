/// <summary>
/// Deals no damage now. It gives the caster a channelling buff carrying the target's seat and
/// card.ad, and gives the target a matching buff.
/// </summary>
public class YingHuangEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // 施法者获得引导Buff
        BuffManager.Instance?.ApplyBuff(caster.seatId, BuffType.YingHuangChanting,
            target.seatId, 2, 3, card.ad);
        // 目标获得受逢Buff
        BuffManager.Instance?.ApplyBuff(target.seatId, BuffType.YingHuangChanted,
            0, 2, 0, 0);
        caster.ShowSkillTip("莹皇！引导中...");
    }
}
