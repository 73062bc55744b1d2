/*
 * Scene singleton that holds the inspector-configured deck composition and the card view prefab.
 * The composition is a list of card entries plus default counts per rarity. Card lookups by ID are
 * delegated to CardDatabase. InstantiateCard spawns the prefab under a parent and fills its
 * CardDisplay from the card data.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 牌库管理器（场景单例）
/// - libraryToLoad / rarityDefaults：公共牌堆的构成，由 SharedDeckManager.BuildSharedDeck 在服务器端读取
/// - GetCardDataById：按 cardID 查卡牌数据（统一走场景中的 CardDatabase）
/// - InstantiateCard：生成卡牌视图（手牌、飞牌动画、弃牌堆都用它）
/// </summary>
public class DeckManager : MonoBehaviour
{
    public static DeckManager Instance;

    [Header("牌库构成")]
    public List<CardEntry> libraryToLoad = new List<CardEntry>();

    [Header("稀有度默认张数（CardEntry.overrideCount 填0时使用）")]
    public List<RarityRule> rarityDefaults = new List<RarityRule>();

    [Header("卡牌视图预制体（需挂 CardDisplay）")]
    public GameObject cardPrefab;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 根据 cardID 获取卡牌数据（查询 CardDatabase，不另建索引）
    /// </summary>
    public CardData GetCardDataById(int cardId)
    {
        // Returns null with a warning when the database singleton is absent, so callers must
        // handle a null card.
        if (CardDatabase.Instance == null)
        {
            Debug.LogWarning($"[DeckManager] CardDatabase.Instance 为空，无法查询卡牌 cardId={cardId}");
            return null;
        }
        return CardDatabase.Instance.GetCardByID(cardId);
    }

    /// <summary>
    /// 在 parent 下生成一张卡牌视图，并用 CardData 填充 CardDisplay
    /// </summary>
    public GameObject InstantiateCard(CardData data, Transform parent)
    {
        if (data == null) return null;
        if (cardPrefab == null)
        {
            Debug.LogWarning("[DeckManager] cardPrefab 未设置，无法生成卡牌");
            return null;
        }

        GameObject card = Instantiate(cardPrefab, parent);
        // A card with cardID 12 named Strike is named Card_12_Strike in the hierarchy.
        card.name = $"Card_{data.cardID}_{data.cardName}";

        CardDisplay display = card.GetComponent<CardDisplay>();
        // Also searches children, so the CardDisplay may sit on the prefab root or on an object
        // below it.
        if (display == null) display = card.GetComponentInChildren<CardDisplay>();
        if (display != null)
        {
            display.InitializeFromCardData(data);
        }
        else
        {
            Debug.LogWarning($"[DeckManager] 卡牌预制体上没有 CardDisplay: {cardPrefab.name}");
        }

        return card;
    }
}
