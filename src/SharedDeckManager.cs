/*
 * Keeps a shared draw pile on the server for a networked card game. On spawn it builds the pile
 * once from the DeckManager library and shuffles it. RequestDrawCardForPlayer takes cards from the
 * top of the pile, logs each card's ID against the drawing client, and puts the card straight into
 * that player's hand on the server. It then announces the card and per-seat draw counts to clients
 * by RPC. A coroutine can run one draw per player in seat order, and clients turn incoming RPCs
 * into EventBus events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// 公共牌堆管理器
/// 服务器端管理牌库，抽牌时从顶部取牌
/// </summary>
public partial class SharedDeckManager : NetworkBehaviour
{
    /// <summary>
    /// Singleton set in Awake and cleared in OnDestroy; null before the first instance wakes or
    /// after it is destroyed.
    /// </summary>
    public static SharedDeckManager Instance { get; private set; }
    
    // 服务器端的抽牌堆
    private List<CardData> sharedDrawDeck = new List<CardData>();
    
    // 记录每个玩家的抽牌情况
    private Dictionary<ulong, List<int>> playerDrawnCards = new Dictionary<ulong, List<int>>();
    
    // 防止重复初始化
    private bool alreadyInitialized = false;
    
    private void Awake()
    {
        // A second instance destroys its own GameObject, so the first one keeps the static
        // reference.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }
    
    public override void OnDestroy()
    {
        // Only the registered instance clears the reference, so a destroyed duplicate cannot wipe
        // out the live singleton.
        if (Instance == this)
        {
            Instance = null;
        }
        base.OnDestroy();
    }
    
    public override void OnNetworkSpawn()
    {
        Debug.Log($"[SharedDeckManager] OnNetworkSpawn called, IsServer={IsServer}");
        
        // Building and shuffling run only on the server; clients keep an empty local list.
        if (IsServer && !alreadyInitialized)
        {
            BuildSharedDeck();
            ShuffleDeck();
            alreadyInitialized = true;
            Debug.Log($"[SharedDeckManager] Deck built with {sharedDrawDeck.Count} cards");
        }
    }
    
    /// <summary>
    /// 构建公共牌堆（服务器端通过 DeckManager 构建）
    /// </summary>
    public void BuildSharedDeck()
    {
        sharedDrawDeck.Clear();
        
        // Without a DeckManager or library the pile stays empty after the Clear above.
        if (DeckManager.Instance != null && DeckManager.Instance.libraryToLoad != null)
        {
            foreach (var entry in DeckManager.Instance.libraryToLoad)
            {
                if (entry.cardData == null) continue;
                // A positive overrideCount wins; otherwise the rarity default is used. For
                // example, overrideCount 0 with a rarity rule of 3 adds three copies of the same
                // CardData reference.
                int count = entry.overrideCount > 0 ? entry.overrideCount : GetDefaultCountForRarity(entry.cardData.rarity);
                for (int i = 0; i < count; i++)
                {
                    sharedDrawDeck.Add(entry.cardData);
                }
            }
        }
        
        Debug.Log($"[SharedDeckManager] 牌库构建完成，共 {sharedDrawDeck.Count} 张卡");
    }
    
    private int GetDefaultCountForRarity(CardRarity rarity)
    {
        if (DeckManager.Instance != null && DeckManager.Instance.rarityDefaults != null)
        {
            foreach (var rule in DeckManager.Instance.rarityDefaults)
            {
                // Returns the first matching rule, so a duplicate rarity entry later in the list
                // is ignored.
                if (rule.rarity == rarity)
                    return rule.defaultCount;
            }
        }
        // Fallback when there is no DeckManager, no rule list or no rule for this rarity: one
        // copy.
        return 1;
    }
    
    /// <summary>
    /// 从传入的卡牌列表构建牌库
    /// </summary>
    public void BuildDeckFromCards(List<CardData> cards)
    {
        // Replaces the whole pile and does not shuffle; call ShuffleDeck afterwards if order
        // matters.
        sharedDrawDeck.Clear();
        if (cards != null)
        {
            sharedDrawDeck.AddRange(cards);
        }
        Debug.Log($"[SharedDeckManager] 从外部列表构建牌库，共 {sharedDrawDeck.Count} 张卡");
    }
    
    /// <summary>
    /// 洗牌
    /// </summary>
    public void ShuffleDeck()
    {
        for (int i = sharedDrawDeck.Count - 1; i > 0; i--)
        {
            // Random.Range with int arguments excludes the max, so i + 1 lets j equal i. This is a
            // Fisher–Yates pass, and every order is equally likely.
            int j = UnityEngine.Random.Range(0, i + 1);
            CardData temp = sharedDrawDeck[i];
            sharedDrawDeck[i] = sharedDrawDeck[j];
            sharedDrawDeck[j] = temp;
        }
        Debug.Log("[SharedDeckManager] 牌库已洗牌");
    }
    
    /// <summary>
    /// 从牌堆顶部抽牌（服务器端调用）
    /// </summary>
    private CardData DrawCard(ulong playerId)
    {
        if (sharedDrawDeck.Count == 0)
        {
            Debug.LogWarning("[SharedDeckManager] 牌库已空!");
            return null;
        }
        
        CardData drawnCard = sharedDrawDeck[0];
        // RemoveAt(0) shifts every remaining element down one place, keeping index 0 as the new
        // top.
        sharedDrawDeck.RemoveAt(0);
        
        // 记录这个玩家抽到的牌
        if (!playerDrawnCards.ContainsKey(playerId))
        {
            playerDrawnCards[playerId] = new List<int>();
        }
        // Adds the card ID to this player's list, which BroadcastHandCountUpdate reports as the
        // player's count.
        playerDrawnCards[playerId].Add(drawnCard.cardID);
        
        Debug.Log($"[SharedDeckManager] 玩家 {playerId} 抽到 {drawnCard.cardName}，剩余 {sharedDrawDeck.Count} 张");
        
        return drawnCard;
    }
    
    /// <summary>
    /// 获取剩余牌数
    /// </summary>
    public int GetRemainingCount()
    {
        return sharedDrawDeck.Count;
    }
    
    /// <summary>
    /// 检查牌堆是否为空
    /// </summary>
    public bool IsEmpty()
    {
        return sharedDrawDeck.Count == 0;
    }
    
    /// <summary>
    /// 根据 cardId 查找 CardData（先查服务器端牌库，再查本地 DeckManager）
    /// </summary>
    public CardData GetCardDataById(int cardId)
    {
        foreach (var card in sharedDrawDeck)
        {
            // Only cards still in the pile match here; a card that has already been drawn is found
            // only through DeckManager below.
            if (card.cardID == cardId) return card;
        }
        
        if (DeckManager.Instance != null)
        {
            return DeckManager.Instance.GetCardDataById(cardId);
        }
        return null;
    }
    
    /// <summary>
    /// 将卡牌插入牌堆顶部
    /// </summary>
    public void InsertCardAtTop(CardData card)
    {
        if (card == null) return;
        // The next DrawCard returns this card.
        sharedDrawDeck.Insert(0, card);
        Debug.Log($"[SharedDeckManager] 插入牌堆顶部: {card.cardName}，剩余 {sharedDrawDeck.Count} 张");
    }
    
    // ========== RPC 方法 ==========
    
    /// <summary>
    /// 客户端请求抽牌 RPC
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void RequestDrawCardServerRpc(ServerRpcParams param = default)
    {
        ulong senderClientId = param.Receive.SenderClientId;
        // 抽牌由服务器按回合规则发起（准备阶段、卡牌与技能效果），客户端不能自行要牌
        if (senderClientId != NetworkManager.ServerClientId) return;
        RequestDrawCardForPlayer(senderClientId, 1);
    }
    
    /// <summary>
    /// 服务器端处理抽牌请求
    /// </summary>
    public void RequestDrawCardForPlayer(ulong playerId, int count)
    {
        for (int i = 0; i < count; i++)
        {
            CardData drawnCard = DrawCard(playerId);
            
            if (drawnCard != null)
            {
                NetworkCardData networkCard = new NetworkCardData(drawnCard);
                // Falls back to seat 0 when HeroSelectionManager is absent.
                int seatId = GetSeatIdByClientId(playerId);
                
                // 服务器端直接将卡牌存入对应玩家手牌
                if (IsServer)
                {
                    NetworkPlayer player = NetworkPlayer.FindByClientId(playerId);
                    if (player != null)
                    {
                        player.AddCardToHandDirectly(networkCard);
                    }
                    else
                    {
                        Debug.LogWarning($"[SharedDeckManager] NetworkPlayer not found for clientId={playerId}");
                    }
                }
                
                NotifyCardDrawnClientRpc(networkCard, seatId);
                // Sends a full count update after every single card, so drawing three cards sends
                // three broadcasts.
                BroadcastHandCountUpdate();
            }
            else
            {
                ClientRpcParams clientRpcParams = new ClientRpcParams
                {
                    Send = new ClientRpcSendParams
                    {
                        TargetClientIds = new ulong[] { playerId }
                    }
                };
                // Sent only to the drawing client, and the loop stops. For example, with count 3
                // and one card left, the player gets one card and then one empty notice.
                NotifyDeckEmptyClientRpc(clientRpcParams);
                break;
            }
        }
    }
    
    private int GetSeatIdByClientId(ulong clientId)
    {
        if (HeroSelectionManager.Instance != null)
        {
            return HeroSelectionManager.Instance.GetPlayerSeatId(clientId);
        }
        return 0;
    }
    
    // ========== 强制按顺序抽牌 ==========
    
    public void RequestDrawForAllInOrder(int startSeatId)
    {
        if (!IsServer) return;
        StartCoroutine(DrawForAllInOrderCoroutine(startSeatId));
    }
    
    private IEnumerator DrawForAllInOrderCoroutine(int startSeatId)
    {
        var players = NetworkPlayer.GetAllPlayers();
        int playerCount = players.Count;
        
        List<NetworkPlayer> sorted = new List<NetworkPlayer>(players);
        sorted.Sort((a, b) => a.networkSeatId.Value.CompareTo(b.networkSeatId.Value));
        
        // If no player holds startSeatId, dealing starts from the lowest seat.
        int startIndex = 0;
        for (int i = 0; i < sorted.Count; i++)
        {
            if (sorted[i].networkSeatId.Value == startSeatId)
            {
                startIndex = i;
                break;
            }
        }
        
        for (int i = 0; i < playerCount; i++)
        {
            // The index wraps around. With seats 1, 2, 3 and 4 and start seat 3, the order is 3,
            // 4, 1, 2.
            int currentIndex = (startIndex + i) % playerCount;
            NetworkPlayer player = sorted[currentIndex];
            
            RequestDrawCardForPlayer(player.OwnerClientId, 1);
            // Waits half a second between players. The player list is the one captured at the
            // start, so players who join mid-round are skipped.
            yield return new WaitForSeconds(0.5f);
        }
    }
    // ========== 客户端 RPC 方法 ==========
    
    /// <summary>
    /// 通知客户端牌库已空
    /// </summary>
    [ClientRpc]
    private void NotifyDeckEmptyClientRpc(ClientRpcParams clientRpcParams = default)
    {
        // 定向 RPC：仅目标客户端执行
        if (clientRpcParams.Send.TargetClientIds != null && !System.Linq.Enumerable.Contains(clientRpcParams.Send.TargetClientIds, NetworkManager.LocalClientId)) return;
        // Publishes a DeckEmptyEvent for local listeners.
        Debug.LogWarning("[Client] 牌库已空!");
        EventBus.Publish(new DeckEmptyEvent());
    }
    
    /// <summary>
    /// 广播手牌数量更新给所有客户端
    /// </summary>
    public void BroadcastHandCountUpdate()
    {
        if (!IsServer) return;
        
        // Lists only clients who have drawn at least once; a player who has never drawn has no
        // entry.
        NetworkHandCountData[] handCountData = new NetworkHandCountData[playerDrawnCards.Count];
        int index = 0;
        
        foreach (var kvp in playerDrawnCards)
        {
            int seatId = GetSeatIdByClientId(kvp.Key);
            int handCount = kvp.Value.Count;
            handCountData[index] = new NetworkHandCountData(seatId, handCount);
            index++;
        }
        
        NotifyHandCountUpdateClientRpc(handCountData);
    }
    
    /// <summary>
    /// 通知客户端手牌数量更新
    /// </summary>
    [ClientRpc]
    private void NotifyHandCountUpdateClientRpc(NetworkHandCountData[] handCountData)
    {
        Debug.Log($"[Client] 收到手牌数量更新");
        
        Dictionary<int, int> handCountDict = new Dictionary<int, int>();
        foreach (var data in handCountData)
        {
            // Entries with seat 0 or below are dropped, which covers the fallback seat from
            // GetSeatIdByClientId. If two entries share a seat, the later one wins.
            if (data.seatId > 0) handCountDict[data.seatId] = data.handCount;
        }
        EventBus.Publish(new HandCountUpdateEvent(handCountDict));
    }
}
