/*
 * Keeps each seat's active buffs on the server as components on their own GameObjects, stored by
 * seat id, with one buff per BuffType per seat because ApplyBuff refreshes an existing buff
 * instead of stacking it. Applying, dispelling, ticking and removing all edit the same playerBuffs
 * dictionary and then notify clients through the client RPCs, while GetBuffs, HasBuff,
 * GetBuffStacks and GetBuff read it. At the start of a turn, TickBuffsOnTurnStart handles the
 * buffs on the seat whose turn begins. TickCasterBuffsOnTurnStart handles buffs that seat cast, so
 * a buff with a caster counts down on the caster's turn rather than the target's.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

public partial class BuffManager : NetworkBehaviour
{
    /// <summary>
    /// Singleton reference set in Awake; OnDestroy clears it only if it still points to this
    /// object.
    /// </summary>
    public static BuffManager Instance;
    
    /// <summary>
    /// Maps a seat id to that seat's buff list. A seat gets an entry on its first ApplyBuff, and
    /// reads on a seat without an entry return an empty list, false, zero or null.
    /// </summary>
    private Dictionary<int, List<BuffBase>> playerBuffs = new Dictionary<int, List<BuffBase>>();

    private void Awake()
    {
        // A second BuffManager destroys its own GameObject so the first one stays the Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public override void OnDestroy()
    {
        // 如果被销毁的是当前有效实例（例如房间被销毁），清除静态引用
        // 防止下一局新建的实例被误判为"重复"而自毁
        if (Instance == this)
        {
            Instance = null;
        }
        base.OnDestroy();
    }
    
    /// <summary>
    /// Runs only on the server; on clients it returns at once. A type the seat already has is
    /// overwritten, not added: an existing Burn at value 2 with 3 turns, applied again with value 5
    /// and 1 turn, becomes value 5 with 1 turn. chantType and cardAd only matter for ChantingBuff.
    /// </summary>
    public void ApplyBuff(int targetSeatId, BuffType type, int value, int turns, int chantType = 0, int cardAd = 0)
    {
        if (!IsServer) return;
        
        Debug.Log($"[BuffManager] ApplyBuff called: {type} on seat {targetSeatId}, value={value}, turns={turns}, Instance={Instance}");

        // An Unstoppable buff on the target blocks each type that IsNegativeBuff lists, before
        // anything is created or refreshed.
        if (IsNegativeBuff(type))
        {
            if (HasBuff(targetSeatId, BuffType.Unstoppable))
            {
                Debug.Log($"[BuffManager] 霸体免疫负面效果: {type}");
                return;
            }
        }

        if (!playerBuffs.ContainsKey(targetSeatId)) playerBuffs[targetSeatId] = new List<BuffBase>();
        
        var existingBuff = playerBuffs[targetSeatId].Find(b => b.buffType == type);
        // The refresh path does not call OnApplied again; only a newly created buff gets it.
        if (existingBuff != null)
        {
            existingBuff.value = value;
            existingBuff.remainingTurns = turns;
            if (existingBuff is ChantingBuff chanting)
            {
                chanting.chantType = chantType;
                chanting.cardAd = cardAd;
            }
            NotifyBuffAddedClientRpc(targetSeatId, type, value);
        }
        else
        {
            // Each buff lives as a component on its own GameObject, which is destroyed whenever
            // the buff is removed.
            var buffObj = new GameObject($"Buff_{type}_{targetSeatId}");
            var buff = CreateBuffComponent(buffObj, type);
            if (buff == null)
            {
                Destroy(buffObj);
                return;
            }
            buff.buffType = type;
            buff.value = value;
            buff.remainingTurns = turns;
            if (buff is ChantingBuff chanting)
            {
                chanting.chantType = chantType;
                chanting.cardAd = cardAd;
            }
            playerBuffs[targetSeatId].Add(buff);
            // OnApplied runs only if the seat currently maps to a NetworkPlayer; otherwise the
            // buff is still stored and announced to clients.
            NetworkPlayer np = NetworkPlayer.GetBySeatId(targetSeatId);
            if (np != null) buff.OnApplied(np);
            
            NotifyBuffAddedClientRpc(targetSeatId, type, value);
            Debug.Log($"[BuffManager] 添加 Buff: {type} on seat {targetSeatId}, value={value}, turns={turns}");
        }
    }

    /// <summary>
    /// Tags the buff with its caster after the normal apply, and a casterSeatId above zero moves
    /// its countdown to TickCasterBuffsOnTurnStart. If Unstoppable blocked the apply, a buff of
    /// that type the seat already had still gets the caster set.
    /// </summary>
    public void ApplyBuff(int targetSeatId, BuffType type, int value, int turns, int casterSeatId, int chantType, int cardAd)
    {
        ApplyBuff(targetSeatId, type, value, turns, chantType, cardAd);
        if (casterSeatId > 0 && playerBuffs.ContainsKey(targetSeatId))
        {
            var existingBuff = playerBuffs[targetSeatId].Find(b => b.buffType == type);
            if (existingBuff != null)
            {
                existingBuff.casterSeatId = casterSeatId;
            }
        }
    }
    
    /// <summary>
    /// Both colour and text updates go straight to client RPCs with no IsServer check.
    /// </summary>
    public void UpdateBuffColor(int seatId, BuffType type, Color color)
    {
        UpdateBuffColorClientRpc(seatId, type, color);
    }

    public void UpdateBuffText(int seatId, BuffType type, string text)
    {
        UpdateBuffTextClientRpc(seatId, type, text);
    }
    
    /// <summary>
    /// Maps a BuffType to its component class. The five Chanting types share ChantingBuff and the
    /// five Chanted types share ChantedBuff, told apart by buffType. An unlisted type logs a
    /// warning and gets a BurnBuff component.
    /// </summary>
    private BuffBase CreateBuffComponent(GameObject obj, BuffType type)
    {
        switch (type)
        {
            case BuffType.Burn: return obj.AddComponent<BurnBuff>();
            case BuffType.Burning: return obj.AddComponent<BurningBuff>();
            case BuffType.Poison: return obj.AddComponent<PoisonBuff>();
            case BuffType.Stun: return obj.AddComponent<StunBuff>();
            case BuffType.WuDingChanting:
            case BuffType.YingHuangChanting:
            case BuffType.RequiemChanting:
            case BuffType.YanLv2Chanting:
            case BuffType.YanLv3Chanting:
                return obj.AddComponent<ChantingBuff>();
            case BuffType.WuDingChanted:
            case BuffType.YingHuangChanted:
            case BuffType.RequiemChanted:
            case BuffType.YanLv2Chanted:
            case BuffType.YanLv3Chanted:
                return obj.AddComponent<ChantedBuff>();
            case BuffType.Afterimage: return obj.AddComponent<AfterimageBuff>();
            case BuffType.Sharp: return obj.AddComponent<SharpBuff>();
            case BuffType.Confusion: return obj.AddComponent<ConfusionBuff>();
            case BuffType.Splash: return obj.AddComponent<SplashBuff>();
            case BuffType.Weak: return obj.AddComponent<WeakBuff>();
            case BuffType.Block: return obj.AddComponent<BlockBuff>();
            case BuffType.Bloodthirsty: return obj.AddComponent<BloodthirstyBuff>();
            case BuffType.Unstoppable: return obj.AddComponent<UnstoppableBuff>();
            case BuffType.HPShare: return obj.AddComponent<HPShareBuff>();
            case BuffType.Top: return obj.AddComponent<TopBuff>();
            case BuffType.Bottom: return obj.AddComponent<BottomBuff>();
            case BuffType.Thorn: return obj.AddComponent<ThornBuff>();
            case BuffType.Origami: return obj.AddComponent<OrigamiBuff>();
            case BuffType.Silence: return obj.AddComponent<SilenceBuff>();
            case BuffType.CostHalf: return obj.AddComponent<CostHalfBuff>();
            case BuffType.Elixir: return obj.AddComponent<ElixirBuff>();
            case BuffType.ThunderGod: return obj.AddComponent<ThunderGodBuff>();
            case BuffType.Veda: return obj.AddComponent<VedaBuff>();
            case BuffType.TaoHuaBloodthirsty: return obj.AddComponent<TaoHuaBloodthirstyBuff>();
            case BuffType.LuoYingBinFen: return obj.AddComponent<LuoYingBinFenBuff>();
            case BuffType.BoneBreak: return obj.AddComponent<BoneBreakBuff>();
            default: Debug.LogWarning($"[BuffManager] 未知 BuffType: {type}"); return obj.AddComponent<BurnBuff>();
        }
    }
    
    /// <summary>
    /// Exchanges whole lists between two seats. A seat without an entry contributes a fresh empty
    /// list, so both seats have entries afterward. The buff components are not notified of the
    /// move.
    /// </summary>
    public void SwapPlayerBuffs(int seatA, int seatB)
    {
        var buffsA = playerBuffs.ContainsKey(seatA) ? playerBuffs[seatA] : new List<BuffBase>();
        var buffsB = playerBuffs.ContainsKey(seatB) ? playerBuffs[seatB] : new List<BuffBase>();
        playerBuffs[seatA] = buffsB;
        playerBuffs[seatB] = buffsA;
    }
    
    /// <summary>
    /// ApplyBuff uses this list to decide what Unstoppable blocks.
    /// </summary>
    public static bool IsNegativeBuff(BuffType type) => type == BuffType.Burn || type == BuffType.Burning || type == BuffType.Poison || type == BuffType.Stun || type == BuffType.Weak || type == BuffType.Confusion || type == BuffType.HPShare || type == BuffType.Bottom || type == BuffType.Silence || type == BuffType.BoneBreak;

    /// <summary>
    /// RemoveAllPositiveBuffs uses this list to choose what a dispel strips.
    /// </summary>
    public static bool IsPositiveBuff(BuffType type) => type == BuffType.Unstoppable || type == BuffType.Immunity || type == BuffType.Afterimage || type == BuffType.Block || type == BuffType.Sharp || type == BuffType.Splash || type == BuffType.Bloodthirsty || type == BuffType.Top || type == BuffType.Thorn || type == BuffType.Origami || type == BuffType.CostHalf || type == BuffType.Elixir;

    public void RemoveAllPositiveBuffs(int seatId)
    {
        if (!playerBuffs.ContainsKey(seatId)) return;
        var buffs = playerBuffs[seatId];
        var toRemove = new List<BuffBase>();
        // Matches are collected first because removing from buffs while a foreach walks it would
        // throw.
        foreach (var buff in buffs) { if (IsPositiveBuff(buff.buffType)) toRemove.Add(buff); }
        NetworkPlayer np = NetworkPlayer.GetBySeatId(seatId);
        foreach (var buff in toRemove)
        {
            if (np != null) buff.OnRemoved(np);
            buffs.Remove(buff);
            Destroy(buff.gameObject);
            NotifyBuffRemovedClientRpc(seatId, buff.buffType);
            Debug.Log($"[BuffManager] 驱散增益: {buff.buffType} on seat {seatId}");
        }
    }

    public void RemoveAllNegativeBuffs(int seatId)
    {
        if (!playerBuffs.ContainsKey(seatId)) return;
        // Besides every type IsNegativeBuff lists, the cleanse also strips the five Chanted types.
        // Find takes the first match per type, which is the only one because ApplyBuff keeps one
        // buff per type.
        var toRemove = new[] { BuffType.Burn, BuffType.Burning, BuffType.Poison, BuffType.Stun, BuffType.Weak, BuffType.Confusion, BuffType.HPShare, BuffType.Bottom, BuffType.Silence, BuffType.BoneBreak, BuffType.WuDingChanted, BuffType.YingHuangChanted, BuffType.RequiemChanted, BuffType.YanLv2Chanted, BuffType.YanLv3Chanted };
        NetworkPlayer np = NetworkPlayer.GetBySeatId(seatId);
        foreach (var type in toRemove)
        {
            var buff = playerBuffs[seatId].Find(b => b.buffType == type);
            if (buff != null)
            {
                if (np != null) buff.OnRemoved(np);
                playerBuffs[seatId].Remove(buff);
                Destroy(buff.gameObject);
                NotifyBuffRemovedClientRpc(seatId, type);
                Debug.Log($"[BuffManager] 净化负面: {type} on seat {seatId}");
            }
        }
    }

    /// <summary>
    /// Handles the seat's own buffs at the start of its turn. It does nothing if the seat has no
    /// entry or no NetworkPlayer.
    /// </summary>
    public void TickBuffsOnTurnStart(int seatId)
    {
        if (!IsServer) return;
        if (!playerBuffs.ContainsKey(seatId)) return;
        NetworkPlayer np = NetworkPlayer.GetBySeatId(seatId);
        if (np == null) return;

        var buffs = playerBuffs[seatId];
        var toRemove = new List<BuffBase>();
        // Expired buffs are only gathered during the backward walk. They are removed after the
        // loop finishes.
        for (int i = buffs.Count - 1; i >= 0; i--)
        {
            var buff = buffs[i];
            if (buff.casterSeatId > 0) continue; // caster-tick buffs are handled by施法者 turn, not target turn to prevent double decrement
            int oldTurns = buff.remainingTurns;
            buff.OnTurnStart(np);
            // If the buff didn't decrement its own turns, we decrement it here
            if (buff.remainingTurns == oldTurns)
            {
                buff.TickDown();
            }
            // After the tick, IsExpired decides removal. An expired buff gets OnRemoved, loses its
            // GameObject and is announced to clients.
            if (buff.IsExpired()) toRemove.Add(buff);
        }
        foreach (var buff in toRemove)
        {
            buff.OnRemoved(np);
            buffs.Remove(buff);
            Destroy(buff.gameObject);
            NotifyBuffRemovedClientRpc(seatId, buff.buffType);
            Debug.Log($"[BuffManager] 移除过期 Buff: {buff.buffType} on seat {seatId}");
        }
    }

    /// <summary>
    /// On the caster's turn, counts down every buff on any seat whose casterSeatId matches. Buffs
    /// on seats without a NetworkPlayer are skipped, neither ticked nor removed.
    /// </summary>
    public void TickCasterBuffsOnTurnStart(int casterSeatId)
    {
        if (!IsServer) return;
        // Seat and buff pairs are collected because the dictionary and its lists can't be changed
        // during the foreach.
        var toRemove = new List<(int seatId, BuffBase buff)>();
        foreach (var kvp in playerBuffs)
        {
            int seatId = kvp.Key;
            var buffs = kvp.Value;
            for (int i = buffs.Count - 1; i >= 0; i--)
            {
                var buff = buffs[i];
                if (buff.casterSeatId == casterSeatId)
                {
                    NetworkPlayer np = NetworkPlayer.GetBySeatId(seatId);
                    if (np == null) continue;
                    int oldTurns = buff.remainingTurns;
                    buff.OnTurnStart(np);
                    if (buff.remainingTurns == oldTurns)
                    {
                        buff.TickDown();
                    }
                    if (buff.IsExpired()) toRemove.Add((seatId, buff));
                }
            }
        }
        foreach (var item in toRemove)
        {
            int seatId = item.seatId;
            var buff = item.buff;
            if (!playerBuffs.ContainsKey(seatId)) continue;
            NetworkPlayer np = NetworkPlayer.GetBySeatId(seatId);
            if (np != null) buff.OnRemoved(np);
            playerBuffs[seatId].Remove(buff);
            Destroy(buff.gameObject);
            NotifyBuffRemovedClientRpc(seatId, buff.buffType);
            Debug.Log($"[BuffManager] 施法者回合移除 caster-tick Buff: {buff.buffType} on seat {seatId} (caster={casterSeatId})");
        }
    }

    /// <summary>
    /// Only calls OnTurnEnd on each buff; countdown and removal happen at turn start, not here.
    /// </summary>
    public void TickBuffsOnTurnEnd(int seatId)
    {
        if (!IsServer) return;
        if (!playerBuffs.ContainsKey(seatId)) return;
        NetworkPlayer np = NetworkPlayer.GetBySeatId(seatId);
        if (np == null) return;

        var buffs = playerBuffs[seatId];
        foreach (var buff in buffs) buff.OnTurnEnd(np);
    }
    
    /// <summary>
    /// A buff whose TryExecute returns true is consumed: it is taken off the seat, destroyed and
    /// announced to clients here.
    /// </summary>
    public void TryExecuteBuffs(int seatId)
    {
        if (!IsServer) return;
        if (!playerBuffs.ContainsKey(seatId)) return;
        NetworkPlayer np = NetworkPlayer.GetBySeatId(seatId);
        if (np == null) return;
        
        var toRemove = new List<BuffBase>();
        // Iterates over a copy, so the loop survives changes made to the seat's list while
        // TryExecute runs.
        foreach (var buff in new List<BuffBase>(playerBuffs[seatId]))
        {
            if (buff.TryExecute(np)) toRemove.Add(buff);
        }
        
        foreach (var buff in toRemove)
        {
            // The Contains check skips a buff that is no longer in the list when removal starts.
            if (playerBuffs[seatId].Contains(buff))
            {
                playerBuffs[seatId].Remove(buff);
                Destroy(buff.gameObject);
                NotifyBuffRemovedClientRpc(seatId, buff.buffType);
            }
        }
    }

    /// <summary>
    /// Returns the stored list itself, so a caller that edits it edits the seat's buffs. An unknown
    /// seat gets a new empty list that is not stored.
    /// </summary>
    public List<BuffBase> GetBuffs(int seatId)
    {
        if (playerBuffs.TryGetValue(seatId, out var buffs)) return buffs;
        return new List<BuffBase>();
    }

    public bool HasBuff(int seatId, BuffType type)
    {
        if (!playerBuffs.ContainsKey(seatId)) return false;
        return playerBuffs[seatId].Exists(b => b.buffType == type);
    }


    /// <summary>
    /// Sums value over buffs of this type. Because ApplyBuff keeps one per type, the sum is that
    /// buff's value: Veda at value 3 gives 3, and an absent type gives 0.
    /// </summary>
    public int GetBuffStacks(int seatId, BuffType type)
    {
        if (!playerBuffs.ContainsKey(seatId)) return 0;
        int total = 0;
        foreach (var b in playerBuffs[seatId])
        {
            if (b.buffType == type)
                total += b.value;
        }
        return total;
    }


    /// <summary>
    /// Returns null when the seat has no entry or no buff of that type.
    /// </summary>
    public BuffBase GetBuff(int seatId, BuffType type)
    {
        if (!playerBuffs.ContainsKey(seatId)) return null;
        return playerBuffs[seatId].Find(b => b.buffType == type);
    }

    /// <summary>
    /// Removes the single buff of that type with OnRemoved, destruction and a client notice; if
    /// there is no such buff, nothing happens.
    /// </summary>
    public void RemoveBuff(int seatId, BuffType type)
    {
        if (!playerBuffs.ContainsKey(seatId)) return;
        var buffs = playerBuffs[seatId];
        var buff = buffs.Find(b => b.buffType == type);
        if (buff != null)
        {
            NetworkPlayer np = NetworkPlayer.GetBySeatId(seatId);
            if (np != null) buff.OnRemoved(np);
            buffs.Remove(buff);
            Destroy(buff.gameObject);
            NotifyBuffRemovedClientRpc(seatId, type);
        }
    }


}
