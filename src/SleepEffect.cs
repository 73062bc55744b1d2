/// <summary>
/// Lowers the cooldown in slot 0 by one without going below zero, then copies it to the seat's
/// CombatUnit and refreshes its action panel when present. It adds one shield point credited to the
/// caster, raises the shield-gained event and syncs. Last, it sets its own cooldown and shows a
/// tip.
/// </summary>
public class SleepEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // 通宵CD-1
        if (caster.skillCooldowns[0] > 0)
        {
            caster.skillCooldowns[0]--;
        }

        CombatUnit unit = CombatUnit.GetBySeatId(caster.seatId);
        if (unit != null)
        {
            unit.currentCooldowns[0] = caster.skillCooldowns[0];
            if (unit.myActionPanel != null)
            {
                unit.myActionPanel.RefreshDynamicState();
            }
        }

        // 获得1点护盾
        caster.currentShield.Value += 1;
        caster.shieldCasterSeatId = caster.seatId;
        GameEvents.TriggerShieldGained(caster, 1);
        EffectUtils.SyncToCombatUnit(caster);

        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("休眠！通宵CD-1，获得1点护盾");
    }
}
