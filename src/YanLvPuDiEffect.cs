/// <summary>
/// Deals one physical hit now. It then gives the caster a channelling buff carrying the target's
/// seat and card.ad, and gives the target a marker buff.
/// </summary>
public class YanLvPuDiEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;
        int damage = UnityEngine.Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        EffectUtils.ApplyDamageToTarget(target, damage, false, caster.seatId);

        // 施法者获得引导Buff
        BuffManager.Instance?.ApplyBuff(caster.seatId, BuffType.YanLv2Chanting,
            target.seatId, 1, 5, card.ad);
        // 目标获得受法Buff
        BuffManager.Instance?.ApplyBuff(target.seatId, BuffType.YanLv2Chanted,
            0, 1, 0, 0);
        caster.ShowSkillTip($"闫闾扑地！一段伤害{damage}，引导中...");
    }
}
