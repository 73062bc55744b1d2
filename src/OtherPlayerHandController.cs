/*
 * Shows another seat's hand size and plays a short draw animation for that seat. A static map
 * keyed by seat lets other code find a controller through GetInstance, and RebindSeatId is what
 * fills it: it swaps the seat, then resubscribes to CardDrawnEvent on the EventBus and to that
 * seat's NetworkPlayer hand list. Until a NetworkPlayer exists for the seat, Update keeps polling
 * for one. After binding, each hand-list change pushes the new count into handCountText.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class OtherPlayerHandController : MonoBehaviour
{
    /// <summary>
    /// Keyed by seat number. Only seats above zero are stored, and a later controller rebound to
    /// the same seat replaces the earlier entry.
    /// </summary>
    private static Dictionary<int, OtherPlayerHandController> instances = new Dictionary<int, OtherPlayerHandController>();
    
    [Header("玩家座位号")]
    public int seatId;

    [Header("手牌数量显示")]
    public Text handCountText;

    [Header("动画终点")]
    public Transform drawEndPoint;

    [Header("弃牌堆引用")]
    public DiscardPileController discardPileController;
    
    // Track which player we are subscribed to for cleanup
    private NetworkPlayer boundNetworkPlayer;

    void OnDestroy()
    {
        // Seat 0 or below is never stored in the map, so there is nothing to remove for it.
        if (seatId > 0)
        {
            instances.Remove(seatId);
        }
        
        // Cleanup network subscription
        UnsubscribeFromPlayer();
        
        EventBus.Unsubscribe<CardDrawnEvent>(OnCardDrawn);
    }
    
    /// <summary>
    /// Returns null when no controller is registered for the seat, which includes any time before a
    /// RebindSeatId call has stored one.
    /// </summary>
    public static OtherPlayerHandController GetInstance(int seatId)
    {
        instances.TryGetValue(seatId, out OtherPlayerHandController controller);
        return controller;
    }

    /// <summary>
    /// Avoid stale seat bindings after exit/queue operations:
    /// when panel order changes, each clone must be re-mapped by cloneIndex.
    /// </summary>
    public void RebindSeatId(int newSeatId)
    {
        // The old key is removed first so the map never points this controller at a seat it no
        // longer shows.
        if (seatId > 0)
        {
            instances.Remove(seatId);
        }

        seatId = newSeatId;

        if (seatId > 0)
        {
            instances[seatId] = this;
        }

        // Re-bind events/bindings to the latest seat
        EventBus.Unsubscribe<CardDrawnEvent>(OnCardDrawn);
        // Dropping the hand-list handler and clearing the bound player makes
        // TryBindToNetworkPlayer look up the new seat instead of keeping the old one.
        UnsubscribeFromPlayer();

        EventBus.Subscribe<CardDrawnEvent>(OnCardDrawn);
        TryBindToNetworkPlayer();

        UpdateHandCount(0);
        Debug.Log($"[OtherPlayerHand] Rebound to seatId={seatId}");
    }

    void Start()
    {
        UpdateHandCount(0);
    }
    
    void Update()
    {
        // Continuous binding attempt until successful
        if (boundNetworkPlayer == null && seatId > 0)
        {
            // Runs every frame while unbound, so a NetworkPlayer that spawns after this object is
            // picked up on the next Update after GetBySeatId returns it. Seats of 0 or below never
            // bind.
            TryBindToNetworkPlayer();
        }
    }
    
    private void TryBindToNetworkPlayer()
    {
        NetworkPlayer np = NetworkPlayer.GetBySeatId(seatId);
        // Comparing against the current binding avoids adding a second handler to the same list,
        // since += on an event stacks duplicate handlers.
        if (np != null && np != boundNetworkPlayer)
        {
            UnsubscribeFromPlayer();
            boundNetworkPlayer = np;
            np.HandCards.OnListChanged += OnHandCardsChanged;
            UpdateHandCount(np.HandCards.Count);
            Debug.Log($"[OtherPlayerHand] Bound to NetworkPlayer seatId={seatId}, handCount={np.HandCards.Count}");
        }
    }
    
    private void UnsubscribeFromPlayer()
    {
        if (boundNetworkPlayer != null)
        {
            boundNetworkPlayer.HandCards.OnListChanged -= OnHandCardsChanged;
            boundNetworkPlayer = null;
        }
    }
    
    private void OnHandCardsChanged(Unity.Netcode.NetworkListEvent<NetworkCardData> evt)
    {
        // The event payload is ignored and the whole list's Count is reread, so adds, removes and
        // clears all end in the same refresh.
        if (boundNetworkPlayer != null)
        {
            UpdateHandCount(boundNetworkPlayer.HandCards.Count);
        }
    }

    private void OnCardDrawn(CardDrawnEvent e)
    {
        // Draw events for every seat arrive here, and only those aimed at this controller's seat
        // are animated.
        if (e.TargetSeatId != seatId) return;

        CardData cardData = null;
        if (DeckManager.Instance != null)
        {
            // The event carries only an id, which is resolved to full CardData here. When
            // DeckManager is missing, cardData stays null and CreateDrawAnimationCard returns
            // without animating.
            cardData = DeckManager.Instance.GetCardDataById(e.CardData.cardId);
        }

        CreateDrawAnimationCard(cardData);
    }

    public void UpdateHandCount(int count)
    {
        if (handCountText)
        {
            handCountText.text = count.ToString();
        }
    }

    public Vector3 GetDrawEndPointPosition()
    {
        if (drawEndPoint != null)
        {
            return drawEndPoint.position;
        }
        return transform.position;
    }

    public Vector3 GetDiscardEndPointPosition()
    {
        if (discardPileController != null)
        {
            return discardPileController.GetDiscardPilePosition();
        }
        return transform.position;
    }

    public void CreateDrawAnimationCard(CardData cardData)
    {
        if (cardData == null || drawEndPoint == null || DeckManager.Instance == null)
        {
            return;
        }

        StartCoroutine(DrawAnimationRoutine(cardData));
    }

    private IEnumerator DrawAnimationRoutine(CardData cardData)
    {
        if (cardData == null || drawEndPoint == null || DeckManager.Instance == null)
        {
            yield break;
        }

        // The card is parented alongside drawEndPoint, so its localPosition is in the same space
        // as drawEndPoint.localPosition.
        GameObject cardGO = DeckManager.Instance.InstantiateCard(cardData, drawEndPoint.parent);
        if (cardGO == null)
        {
            yield break;
        }

        cardGO.transform.localPosition = drawEndPoint.localPosition;
        cardGO.transform.localScale = Vector3.one * 0.8f;

        CardDisplay cardDisplay = cardGO.GetComponent<CardDisplay>();
        if (cardDisplay != null)
        {
            cardDisplay.SetCardFace(false);
        }

        // Turning off raycastTarget on every child Image keeps the passing card from catching
        // pointer clicks meant for the UI beneath it.
        SetCardRaycastTarget(cardGO, false);

        // The card starts 200 units left of the end point and slides right to it over 0.3 seconds,
        // which is about 18 frames at 60 frames per second.
        Vector3 startPos = cardGO.transform.localPosition + new Vector3(-200, 0, 0);
        float duration = 0.3f;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // t can pass 1 on the last frame, but Vector3.Lerp clamps it, so the card never
            // overshoots the end point.
            float t = elapsed / duration;
            cardGO.transform.localPosition = Vector3.Lerp(startPos, drawEndPoint.localPosition, t);
            yield return null;
        }

        cardGO.transform.localPosition = drawEndPoint.localPosition;
        // After snapping to the exact end point the card is destroyed, so the animation leaves no
        // object behind.
        Destroy(cardGO);
    }

    private void SetCardRaycastTarget(GameObject card, bool enable)
    {
        Image[] images = card.GetComponentsInChildren<Image>();
        foreach (Image img in images)
        {
            img.raycastTarget = enable;
        }
    }
}
