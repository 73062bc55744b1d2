/*
 * Holds one deck of CardData on the server, filled and shuffled in OnNetworkSpawn only when
 * running as server. Cards are drawn from the front of the list. The list itself is not
 * replicated, so on clients it stays empty unless a builder method is called there.
 */
using Unity.Netcode;
using UnityEngine;
using System.Collections.Generic;

public class NetworkDeck : NetworkBehaviour
{
    [Header("卡牌配置")]
    public List<CardData> initialCards;

    private NetworkPlayer owner;

    private List<CardData> currentCards = new List<CardData>();

    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            BuildDeck();
            ShuffleDeck();
        }
    }

    public void BuildDeck()
    {
        currentCards.Clear();

        if (initialCards != null && initialCards.Count > 0)
        {
            // The CardData references are copied into a separate list, so drawing does not shrink
            // initialCards.
            currentCards.AddRange(initialCards);
        }

        Debug.Log($"[NetworkDeck] Deck built with {currentCards.Count} cards");
    }

    public void BuildDeckFromCards(List<CardData> cards)
    {
        currentCards.Clear();

        if (cards != null)
        {
            currentCards.AddRange(cards);
        }

        Debug.Log($"[NetworkDeck] Deck built from external list, {currentCards.Count} cards");
    }

    public void SetOwner(NetworkPlayer player)
    {
        owner = player;
    }

    [ServerRpc]
    public void ShuffleDeckServerRpc()
    {
        ShuffleDeck();
    }

    public void ShuffleDeck()
    {
        // This is a Fisher–Yates shuffle. Random.Range with ints excludes its maximum, so i + 1
        // lets a card stay in place. With three cards, i=2 swaps with index 0..2, then i=1 swaps
        // with 0..1.
        for (int i = currentCards.Count - 1; i > 0; i--)
        {
            int randomIndex = Random.Range(0, i + 1);
            CardData temp = currentCards[i];
            currentCards[i] = currentCards[randomIndex];
            currentCards[randomIndex] = temp;
        }

        Debug.Log("[NetworkDeck] Deck shuffled");
    }

    /// <summary>
    /// Removes and returns the card at index 0, or returns null on an empty deck, which callers
    /// must check.
    /// </summary>
    public CardData DrawCard()
    {
        if (currentCards.Count == 0)
        {
            Debug.Log("[NetworkDeck] Deck is empty!");
            return null;
        }

        CardData drawnCard = currentCards[0];
        currentCards.RemoveAt(0);

        Debug.Log($"[NetworkDeck] Drew card: {drawnCard.cardName}, remaining: {currentCards.Count}");
        return drawnCard;
    }

    public CardData PeekCard()
    {
        if (currentCards.Count == 0)
        {
            return null;
        }
        return currentCards[0];
    }

    public int GetRemainingCards()
    {
        return currentCards.Count;
    }

    public bool IsEmpty()
    {
        return currentCards.Count == 0;
    }
}
