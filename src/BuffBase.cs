/*
 * Abstract MonoBehaviour base for all buffs, holding type, remaining turns, magnitude and caster
 * seat, plus hooks for subclasses to override. By default it expires once remaining turns reach
 * zero or below, and TickDown lowers the count by one.
 */
using UnityEngine;

public abstract class BuffBase : MonoBehaviour
{
    public BuffType buffType;
    public int remainingTurns;
    public int value;
    public int casterSeatId;

    public abstract void OnTurnStart(NetworkPlayer owner);
    
    public virtual void OnTurnEnd(NetworkPlayer owner) { }

    public virtual void OnApplied(NetworkPlayer owner) { }

    public virtual void OnRemoved(NetworkPlayer owner) { }

    public virtual bool TryExecute(NetworkPlayer owner) { return false; }

    public virtual bool IsExpired() { return remainingTurns <= 0; }

    public void TickDown() { remainingTurns--; }
}
