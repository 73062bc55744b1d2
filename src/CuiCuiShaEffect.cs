/// <summary>
/// #44 鲨！鲨！鲨！
/// 本回合攻击力+1
/// </summary>
public class CuiCuiShaEffect : ICardEffect
{
    public void Execute(NetworkPlayer caster, NetworkPlayer target, NetworkCardData card)
    {
        // Only temporary attack rises, so base attack stays untouched. The stats are synced after
        // the change.
        caster.temporaryAtk++;

        caster.ShowSkillTip("鲨！鲨！鲨！本回合攻击力+1");
        caster.SyncCombatStatsToAll();
    }
}
