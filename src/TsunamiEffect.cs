/// <summary>
/// Hits the target twice and then gives the caster a one-turn Afterimage buff. The second hit adds
/// 1 to the card's AD.
/// </summary>
public class TsunamiEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // 伤害
        int damage = UnityEngine.Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        EffectUtils.ApplyDamageToTarget(target, damage, false, caster.seatId);

        // 下一段
        int damage2 = UnityEngine.Mathf.Max(0, card.ad + 1 + caster.currentAtk - target.currentDef);
        EffectUtils.ApplyDamageToTarget(target, damage2, false, caster.seatId);

        // 自身增益
        BuffManager.Instance?.ApplyBuff(caster.seatId, BuffType.Afterimage, 1, 1, 0, 0);
        caster.ShowSkillTip($"排山倒海！{damage}+{damage2}伤害，获得残影");
    }
}
