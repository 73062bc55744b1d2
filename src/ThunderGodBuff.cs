/*
 * Countdown buff whose TryExecute deals value magic damage to each living enemy and heals each
 * injured ally by 1 HP, then returns true.
 */
using UnityEngine;

public class ThunderGodBuff : BuffBase
{
    public override void OnTurnStart(NetworkPlayer owner)
    {
        TickDown();
    }

    // 回合开始时降到0仍保留，留到出牌阶段由 TryExecute 触发后移除
    public override bool IsExpired() => remainingTurns < 0;

    public override bool TryExecute(NetworkPlayer owner)
    {
        // Only a negative count blocks firing; TryExecute itself does not wait for the count to
        // reach zero.
        if (remainingTurns < 0) return false;

        foreach (var enemy in owner.GetAllEnemies())
        {
            if (enemy.currentHealth.Value > 0)
            {
                EffectUtils.ApplyMagicDamage(enemy, value, owner.seatId);
            }
        }

        foreach (var ally in owner.GetAllAllies())
        {
            // The heal is 1 and applies only to allies below max HP, so it never raises HP above
            // max.
            if (ally.currentHealth.Value < ally.maxHealth.Value)
            {
                ally.currentHealth.Value += 1;
                EffectUtils.SyncHPShare(ally, 1);
                EffectUtils.SyncToCombatUnit(ally);
            }
        }

        owner.ShowSkillTip($"雷电之神！敌方全体受到{value}点法术伤害，己方全体HP+1");
        Debug.Log($"[ThunderGodBuff] 雷电之神触发，seat={owner.seatId}，伤害={value}");

        return true;
    }
}
