using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// SharedDeckManager 客户端部分：抽牌通知
/// </summary>
public partial class SharedDeckManager
{
    /// <summary>
    /// 通知客户端有玩家抽到一张牌：发布 CardDrawnEvent，
    /// 本地玩家的 HandManager 播放飞牌并生成手牌，其他玩家面板播放抽牌动画
    /// </summary>
    [ClientRpc]
    private void NotifyCardDrawnClientRpc(NetworkCardData card, int seatId)
    {
        EventBus.Publish(new CardDrawnEvent(card, seatId));
    }
}
