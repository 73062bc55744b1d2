/*
 * Builds an id-to-CardData dictionary from allCards in Awake and serves lookups through the static
 * Instance.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 必须将此脚本挂载到游戏起始的 GameObject 上，
/// 并在 Inspector 中把所有的 CardData (.asset) 拖入 allCards 列表中。
/// </summary>
public class CardDatabase : MonoBehaviour
{
    public static CardDatabase Instance;
    
    public List<CardData> allCards;
    
    // 使用字典提高查询效率
    private Dictionary<int, CardData> cardLookup;

    private void Awake()
    {
        Instance = this;
        cardLookup = new Dictionary<int, CardData>();
        foreach (var card in allCards)
        {
            // On a duplicate cardID, the first card in list order is kept and later ones are only
            // logged.
            if (cardLookup.ContainsKey(card.cardID))
            {
                Debug.LogError($"重复的卡牌ID: {card.cardID} - {card.cardName}");
            }
            else
            {
                cardLookup.Add(card.cardID, card);
            }
        }
    }

    private void OnDestroy()
    {
        if (Instance == this) { Instance = null; }
    }

    /// <summary>
    /// Returns null for an id that is not in the lookup.
    /// </summary>
    public CardData GetCardByID(int id)
    {
        if (cardLookup.TryGetValue(id, out CardData card))
        {
            return card;
        }
        return null;
    }
}
