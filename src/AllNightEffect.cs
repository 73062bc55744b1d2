/// <summary>
/// Two caster-only skill effects: the first sets current mana to max mana plus the next-turn bonus,
/// lowers both defence stats by one and syncs them to all; each then starts its own cooldown.
/// </summary>
public class AllNightEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        // 恢复蓝量（含下回合蓝量加成）
        caster.currentMana.Value = caster.maxMana.Value + caster.nextTurnManaBonus;

        // 防御力-1
        caster.baseDef--;
        caster.baseMDef--;
        caster.SyncCombatStatsToAll();

        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
        caster.ShowSkillTip("熬夜对身体不好还是通宵吧！蓝量已回满。防御力-1。");
    }
}

public class AllNightRegretEffect : ISkillEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, SkillData skill)
    {
        caster.SetSkillCooldownByName(skill.skillName, skill.cooldown);
    }
}
