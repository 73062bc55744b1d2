/*
 * Punishes its owner for playing more than two cards in one turn. OnApplied stores the owner and
 * subscribes to the static card-played and turn-start events; OnRemoved and OnDestroy unsubscribe.
 * The card-played handler counts only the owner's cards, and the count resets on the owner's turn
 * start. From the third card on, each play takes one shield point, or one HP if the shield is
 * empty, firing the death event at zero HP.
 */
using UnityEngine;

public class BoneBreakBuff : BuffBase
{
    private int cardsPlayedThisTurn;
    private NetworkPlayer buffOwner;

    public override void OnApplied(NetworkPlayer owner)
    {
        buffOwner = owner;
        cardsPlayedThisTurn = 0;
        GameEvents.OnCardPlayed += OnCardPlayed;
        // The override is wired as the turn-start handler, so it runs for every player's turn.
        GameEvents.OnTurnStart += OnTurnStart;
        Debug.Log($"[BoneBreakBuff] 施加于 {owner.seatId}");
    }

    public override void OnRemoved(NetworkPlayer owner)
    {
        GameEvents.OnCardPlayed -= OnCardPlayed;
        GameEvents.OnTurnStart -= OnTurnStart;
        Debug.Log($"[BoneBreakBuff] 从 {owner.seatId} 移除");
    }

    // 未经 OnRemoved 被销毁（如随对局场景一起销毁）时也退订静态事件
    void OnDestroy()
    {
        GameEvents.OnCardPlayed -= OnCardPlayed;
        GameEvents.OnTurnStart -= OnTurnStart;
    }

    public override void OnTurnStart(NetworkPlayer owner)
    {
        // Only the owner's turn resets the count; other players' turns leave it unchanged.
        if (owner == buffOwner)
        {
            cardsPlayedThisTurn = 0;
        }
    }

    private void OnCardPlayed(NetworkPlayer caster, NetworkCardData card, NetworkPlayer target)
    {
        if (caster != buffOwner)
            return;
        
        cardsPlayedThisTurn++;
        
        // 第3张及之后才触发伤害
        if (cardsPlayedThisTurn > 2)
        {
            if (buffOwner.currentShield.Value > 0)
            {
                buffOwner.currentShield.Value -= 1;
                buffOwner.ShowSkillTip($"断骨！护盾吸收1点伤害（第{cardsPlayedThisTurn}张）");
            }
            else
            {
                buffOwner.currentHealth.Value -= 1;
                if (buffOwner.currentHealth.Value <= 0)
                {
                    // HP is clamped to 0 before the death event fires.
                    buffOwner.currentHealth.Value = 0;
                    GameEvents.TriggerDeath(buffOwner);
                }
                buffOwner.ShowSkillTip($"断骨！出牌超过2张，受到1点伤害（第{cardsPlayedThisTurn}张）");
            }
            
            EffectUtils.SyncToCombatUnit(buffOwner);
            Debug.Log($"[BoneBreakBuff] {buffOwner.seatId} 出第{cardsPlayedThisTurn}张牌，受1点伤害");
        }
    }
}
