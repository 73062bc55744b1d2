/*
 * Keeps the local hand's card views consistent with the server's HandCards list. Every list change
 * except Add schedules a reconciliation, and Insert also recreates the returned card's view first.
 * Reconciliation runs on the first frame after the latest request, so views destroyed in the
 * request frame are really gone. It only removes surplus views, matched by count per cardId, and
 * never adds missing ones.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// HandManager 网络同步部分：让本地手牌视图跟上服务器对手牌列表的移除与退回
/// </summary>
public partial class HandManager
{
    // 最近一次需要核对手牌的帧号；核对在它之后的帧进行（本帧 Destroy 的卡牌届时已真正销毁）
    private int handSyncRequestFrame = -1;
    /// <summary>
    /// Non-null while a deferred reconciliation is pending, so several changes in one frame start
    /// only one coroutine.
    /// </summary>
    private Coroutine handSyncCoroutine;

    /// <summary>
    /// 本地玩家 HandCards 变化回调
    /// - Add：抽牌 / 偷牌。卡牌视图由 CardDrawnEvent 的飞牌动画或 AddStolenCardUIClientRpc 生成，这里不重复添加
    /// - Insert：服务器退回手牌（出牌校验失败、已被反制），本地出牌时已销毁该卡牌视图，重新生成一张
    /// - Remove / RemoveAt / Clear / Value / Full：服务器移除手牌（超时自动弃牌等），下一帧按手牌列表删掉多余的视图
    /// </summary>
    private void OnHandCardsNetworkChanged(NetworkListEvent<NetworkCardData> e)
    {
        switch (e.Type)
        {
            case NetworkListEvent<NetworkCardData>.EventType.Add:
                return;

            case NetworkListEvent<NetworkCardData>.EventType.Insert:
                Debug.Log($"[HandManager] 手牌退回: cardId={e.Value.cardId}");
                AddStolenCardToHandUI(e.Value.cardId);
                break;
        }

        RequestHandSync();
    }

    private void RequestHandSync()
    {
        handSyncRequestFrame = Time.frameCount;
        // An inactive object cannot run coroutines, so the reconciliation runs immediately
        // instead.
        if (!isActiveAndEnabled)
        {
            SyncHandViewsWithNetworkList();
            return;
        }
        if (handSyncCoroutine == null)
        {
            handSyncCoroutine = StartCoroutine(HandSyncNextFrame());
        }
    }

    private IEnumerator HandSyncNextFrame()
    {
        // 同一帧里 UI 先 Destroy 卡牌、服务器再移除手牌时，卡牌要到帧末才真正销毁，
        // 所以等到最后一次变化之后的帧再核对
        while (Time.frameCount <= handSyncRequestFrame)
        {
            yield return null;
        }
        // Cleared before syncing, so any later request starts a fresh coroutine instead of relying
        // on this one.
        handSyncCoroutine = null;
        SyncHandViewsWithNetworkList();
    }

    /// <summary>
    /// 删掉手牌区中比网络手牌列表多出来的卡牌视图（同一 cardId 从后往前删）。
    /// 少了的不补：正在飞向手牌区的抽牌还不在 handArea 下
    /// </summary>
    private void SyncHandViewsWithNetworkList()
    {
        if (handArea == null || subscribedPlayer == null) return;

        var remaining = new Dictionary<int, int>();
        var hand = subscribedPlayer.HandCards;
        // Counts the copies of each cardId in the server hand; two copies of card 5 give
        // remaining[5] = 2.
        for (int i = 0; i < hand.Count; i++)
        {
            int id = hand[i].cardId;
            remaining.TryGetValue(id, out int n);
            remaining[id] = n + 1;
        }

        var surplus = new List<GameObject>();
        var surplusIds = new List<int>();
        // Children are scanned in order, so the first views of an ID use up its count and later
        // ones become surplus. With remaining[5] = 2 and three views of card 5, the third view is
        // removed. Children without card data are left alone.
        for (int i = 0; i < handArea.childCount; i++)
        {
            var child = handArea.GetChild(i).gameObject;
            var display = child.GetComponent<CardDisplay>();
            if (display == null) display = child.GetComponentInChildren<CardDisplay>();
            if (display == null || display.cardData == null) continue;

            int id = display.cardData.cardID;
            remaining.TryGetValue(id, out int n);
            if (n > 0)
            {
                remaining[id] = n - 1;
            }
            else
            {
                surplus.Add(child);
                surplusIds.Add(id);
            }
        }

        for (int i = 0; i < surplus.Count; i++)
        {
            var card = surplus[i];
            Debug.Log($"[HandManager] 服务器已移除手牌，删除卡牌视图: {card.name}");
            // The view is dropped from both selection sets before it is destroyed, so neither set
            // keeps a destroyed object.
            if (multiSelectedCardObjects.Remove(card))
            {
                multiSelectedCardIds.Remove(surplusIds[i]);
            }
            if (selectedCards.Contains(card))
            {
                DeselectCard(card);
            }
            Destroy(card);
        }
    }
}
