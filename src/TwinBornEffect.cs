/// <summary>
/// Swaps or evens out HP between the caster and the target. It swaps when the caster has at least 4
/// mana and spends 4 mana to do so; otherwise it averages the two totals. Every new value is capped
/// at the receiving unit's max HP.
/// </summary>
public class TwinBornEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        if (target == null) return;

        int casterHp = caster.currentHealth.Value;
        int targetHp = target.currentHealth.Value;
        // The 8 is added only for this check. 12 is reached when the caster has 4 or more mana,
        // and only 4 is actually deducted.
        int mana = caster.currentMana.Value + 8;
        int totalHp = casterHp + targetHp;

        if (mana >= 12)
        {
            caster.currentMana.Value -= 4;
            caster.currentHealth.Value = UnityEngine.Mathf.Min(targetHp, caster.maxHealth.Value);
            target.currentHealth.Value = UnityEngine.Mathf.Min(casterHp, target.maxHealth.Value);
            EffectUtils.SyncToCombatUnit(caster);
            EffectUtils.SyncToCombatUnit(target);
            caster.ShowSkillTip($"彼岸双生！交换血量（{casterHp}↔{targetHp}）");
        }
        else
        {
            int avg = totalHp / 2;
            // The odd point goes to the caster. For example, HP of 7 and 4 make 11, so the caster
            // gets 6 and the target gets 5.
            int remainder = totalHp % 2;
            caster.currentHealth.Value = UnityEngine.Mathf.Min(avg + remainder, caster.maxHealth.Value);
            target.currentHealth.Value = UnityEngine.Mathf.Min(avg, target.maxHealth.Value);
            EffectUtils.SyncToCombatUnit(caster);
            EffectUtils.SyncToCombatUnit(target);
            caster.ShowSkillTip($"彼岸双生！平均血量（均{avg}）");
        }
    }
}
