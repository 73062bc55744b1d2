/*
 * Moves the server from hero selection into play. When hero selection reports that every player
 * has chosen, it waits, tells every client to close selection, waits again, then deals cards one
 * at a time in rounds to the connected clients and finally starts turns. The event subscription is
 * made on spawn, or by polling each frame until the selection singleton exists, and it is removed
 * on despawn. A static Instance keeps the first copy, and later duplicates destroy themselves.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections;
using System.Collections.Generic;

public class GameStartManager : NetworkBehaviour
{
    public static GameStartManager Instance { get; private set; }

    [Header("Settings")]
    public int cardsToDeal = 5;

    private void Awake()
    {
        // A second copy destroys itself and returns before it can overwrite Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public override void OnDestroy()
    {
        // Only the registered copy clears Instance, so a destroyed duplicate leaves the live one
        // in place.
        if (Instance == this)
        {
            Instance = null;
        }
        base.OnDestroy();
    }

    public override void OnNetworkSpawn()
    {
        if (IsServer || IsHost)
        {
            // Server/Host listens for when hero selection is done
            if (HeroSelectionManager.Instance != null)
            {
                HeroSelectionManager.Instance.OnAllPlayersSelected += OnAllPlayersSelected;
            }
            else
            {
                // Wait for HeroSelectionManager if not immediately available
                StartCoroutine(WaitForHeroSelectionManager());
            }
        }
    }

    private System.Collections.IEnumerator WaitForHeroSelectionManager()
    {
        // This polls once per frame and never stops on its own if the selection manager never
        // appears.
        while (HeroSelectionManager.Instance == null)
        {
            yield return null;
        }
        HeroSelectionManager.Instance.OnAllPlayersSelected += OnAllPlayersSelected;
    }

    private void OnAllPlayersSelected()
    {
        Debug.Log("[GameStartManager] OnAllPlayersSelected called!");
        StartCoroutine(DelayThenDealCardsSequentially());
    }

    /// <summary>
    /// This closes selection only on the peer that calls it, whereas the ClientRpc below reaches
    /// every client.
    /// </summary>
    public void OnHeroSelectionCompleted()
    {
        Debug.Log("[GameStartManager] Hero selection completed, closing hero selection panel...");
        
        if (HeroSelectionManager.Instance != null)
        {
            HeroSelectionManager.Instance.FinishSelection();
        }
    }

    private System.Collections.IEnumerator DelayThenDealCardsSequentially()
    {
        // The 2s here plus the 1s below give a 3s gap between the selection event and the first
        // dealt card.
        yield return new WaitForSeconds(2f);
        
        if (IsServer || IsHost)
        {
            // A ClientRpc sent by the server runs on every client, including the host's own client
            // side.
            NotifyHeroSelectionEndClientRpc();
        }

        // Wait a bit for UI to close
        yield return new WaitForSeconds(1f);

        if (IsServer || IsHost)
        {
            DealCardsSequentially();
        }
    }

    [ClientRpc]
    private void NotifyHeroSelectionEndClientRpc()
    {
        if (HeroSelectionManager.Instance != null)
        {
            HeroSelectionManager.Instance.FinishSelection();
        }
    }

    private void DealCardsSequentially()
    {
        StartCoroutine(DealCardsSequentiallyRoutine());
    }

    private IEnumerator DealCardsSequentiallyRoutine()
    {
        Debug.Log("[GameStartManager] DealCardsSequentiallyRoutine started");
        
        var clients = NetworkManager.Singleton.ConnectedClients;
        Debug.Log($"[GameStartManager] Connected clients: {clients.Count}");
        
        if (clients.Count == 0)
        {
            yield break;
        }
        
        // The keys are copied once, so the list stays the same across the yields even if clients
        // connect or disconnect meanwhile.
        var playerIds = new List<ulong>(clients.Keys);
        Debug.Log($"[GameStartManager] Player IDs count: {playerIds.Count}");

        // With cardsToDeal 5 and two players, this makes 10 single-card draws spaced 0.3s apart,
        // about 3s in all, before the final 1s wait.
        for (int round = 0; round < cardsToDeal; round++)
        {
            foreach (var playerId in playerIds)
            {
                Debug.Log($"[GameStartManager] Dealing card to player {playerId}, round {round}");
                
                if (SharedDeckManager.Instance != null)
                {
                    SharedDeckManager.Instance.RequestDrawCardForPlayer(playerId, 1);
                }
                else
                {
                    Debug.LogWarning("[GameStartManager] SharedDeckManager.Instance is null!");
                }
                
                yield return new WaitForSeconds(0.3f);
            }
        }

        Debug.Log($"[GameStartManager] Dealt {cardsToDeal} cards to each player");

        yield return new WaitForSeconds(1f);

        if (TurnManager.Instance != null)
        {
            Debug.Log("[GameStartManager] Starting TurnManager");
            TurnManager.Instance.StartGame();
        }
        else
        {
            Debug.LogWarning("[GameStartManager] TurnManager.Instance is null!");
        }
    }

    /// <summary>
    /// Removing a handler that was never added is a no-op in C#, so clients that never subscribed
    /// can run this too.
    /// </summary>
    public override void OnNetworkDespawn()
    {
        if (HeroSelectionManager.Instance != null)
        {
            HeroSelectionManager.Instance.OnAllPlayersSelected -= OnAllPlayersSelected;
        }
    }
}
