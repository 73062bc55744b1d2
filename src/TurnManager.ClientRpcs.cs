/*
 * Receives the phase-start broadcast on each client, records the local player's own turn count,
 * and updates the local turn panel and the phase timer with the phase duration.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// TurnManager 客户端部分：阶段开始广播
/// </summary>
public partial class TurnManager
{
    // 本地玩家最近一次自己回合的回合数（阶段广播带的是回合玩家的回合数）
    private int localPlayerTurnCount = 0;

    /// <summary>
    /// 广播阶段开始（发给回合玩家 + 其他玩家）：各客户端的回合操作栏显示阶段、座位、回合数，
    /// 倒计时显示本阶段时长（随后由 phaseTimeRemaining 的变化逐帧刷新）
    /// </summary>
    [ClientRpc]
    private void BroadcastPhaseStartClientRpc(ulong activeClientId, TurnPhase phase, float duration, int playerTurnCount)
    {
        if (NetworkManager == null) return;
        if (!NetworkManager.IsListening) return;

        // Compares the local client ID with the active one to decide whether this phase belongs to
        // the local player.
        bool isMyTurn = NetworkManager.Singleton.LocalClientId == activeClientId;
        Debug.Log($"[TurnManager] 阶段开始: {phase}, 回合玩家={activeClientId}, 时长={duration}, 回合数={playerTurnCount}, 我的回合={isMyTurn}");

        // On other players' turns, the panel keeps the count from the local player's last own
        // turn, which is 0 before the first one.
        if (isMyTurn) localPlayerTurnCount = playerTurnCount;
        UpdateLocalPlayerPanel(phase, duration, localPlayerTurnCount);
        TurnDisplayPanelController.Instance?.UpdatePhaseTimer(duration);
    }
}
