/*
 * Relays server-side buff changes to clients by seat. Each ClientRpc looks up the CombatUnit for
 * the given seat and forwards the add, remove, color or text update to it. A client with no
 * CombatUnit for that seat skips the update through the null-conditional call.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// BuffManager 客户端部分：服务器端 Buff 变化后，通知各客户端刷新对应座位角色的 Buff 图标
/// </summary>
public partial class BuffManager
{
    [ClientRpc]
    private void NotifyBuffAddedClientRpc(int seatId, BuffType type, int value)
    {
        CombatUnit.GetBySeatId(seatId)?.AddBuff(type, value);
    }

    [ClientRpc]
    private void NotifyBuffRemovedClientRpc(int seatId, BuffType type)
    {
        CombatUnit.GetBySeatId(seatId)?.RemoveBuff(type);
    }

    [ClientRpc]
    private void UpdateBuffColorClientRpc(int seatId, BuffType type, Color color)
    {
        CombatUnit.GetBySeatId(seatId)?.UpdateBuffColor(type, color);
    }

    [ClientRpc]
    private void UpdateBuffTextClientRpc(int seatId, BuffType type, string text)
    {
        CombatUnit.GetBySeatId(seatId)?.UpdateBuffText(type, text);
    }
}
