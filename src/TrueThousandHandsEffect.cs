/// <summary>
/// Hits the target three times for physical damage equal to card AD plus caster attack minus target
/// defence. The damage is floored at zero.
/// </summary>
public class TrueThousandHandsEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        // 伤害
        int damage = UnityEngine.Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
        // The tip uses the figure computed before the hits. Each hit recomputes its damage from
        // the same stats.
        caster.ShowSkillTip($"真数千手！造成3次{damage}点物理伤害");

        // 三段伤害
        for (int i = 0; i < 3; i++)
        {
            int dmg = UnityEngine.Mathf.Max(0, card.ad + caster.currentAtk - target.currentDef);
            EffectUtils.ApplyDamageToTarget(target, dmg, false, caster.seatId);
        }
    }
}
