/*
 * Persists across scene loads and runs the server side of a match's lifecycle. A start request
 * loads GameScene through the Netcode scene manager, and a flag blocks repeated starts. A one-shot
 * sceneLoaded handler then waits a frame and tells HeroSelectionManager to begin on the server.
 * After a match, ResetToRoom clears event subscriptions, disconnects remote clients, despawns
 * NetworkPlayers, clears the local room list and loads RoomScene. It does this only on a server
 * that is not also a host.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 服务器对局生命周期（跨场景常驻）
/// - 房主开始游戏 → 服务器通过 NetworkSceneManager 切到 GameScene（客户端随之切换），
///   场景加载完成后在服务器上开始英雄选择（客户端由 UIManager.OnGameSceneLoaded 自己开始）
/// - 对局结束 → 专用服务器回到 RoomScene，房间清空；玩家留在结算面板，点「返回大厅」后重新连接
/// </summary>
public class DedicatedServerManager : MonoBehaviour
{
    public static DedicatedServerManager Instance;

    private const string GameSceneName = "GameScene";
    private const string RoomSceneName = "RoomScene";

    private bool isLoadingGameScene = false;

    private void Awake()
    {
        // A second copy destroys only this component, not its GameObject, and the existing
        // instance stays in charge.
        if (Instance != null && Instance != this)
        {
            // 返回 RoomScene 时场景里的副本：保留常驻的那个
            Destroy(this);
            return;
        }
        Instance = this;

        // 切场景时不能被销毁（要在 GameScene 加载完后开始英雄选择、结束后负责重置）
        if (transform.parent != null) transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        // Unsubscribing here covers destruction while a GameScene load is still pending.
        SceneManager.sceneLoaded -= OnGameSceneLoaded;
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // ==================== 开局 ====================

    /// <summary>
    /// 房主开始游戏（RoomRpcHandler.StartGameServerRpc 在服务器上调用）
    /// </summary>
    public static void OnGameStartStatic(List<NetworkPlayerData> players, string roomId)
    {
        if (Instance == null)
        {
            Debug.LogWarning("[DedicatedServerManager] 实例不存在，无法加载游戏场景");
            return;
        }
        Instance.LoadGameScene(roomId);
    }

    private void LoadGameScene(string roomId)
    {
        NetworkManager netManager = NetworkManager.Singleton;
        if (netManager == null || !netManager.IsServer)
        {
            Debug.LogWarning("[DedicatedServerManager] 只有服务器可以切换场景");
            return;
        }
        // The flag stays set from the load request until one frame after GameScene has loaded.
        if (isLoadingGameScene)
        {
            Debug.LogWarning("[DedicatedServerManager] GameScene 正在加载，忽略重复的开始请求");
            return;
        }

        Debug.Log($"[DedicatedServerManager] 房间 {roomId} 开始游戏，加载 {GameSceneName}");
        isLoadingGameScene = true;
        // Subscribed before LoadScene is called, so the loaded event cannot be missed.
        SceneManager.sceneLoaded += OnGameSceneLoaded;

        SceneEventProgressStatus status = netManager.SceneManager.LoadScene(GameSceneName, LoadSceneMode.Single);
        // If Netcode refuses to start the load, the handler and the flag are rolled back so a
        // later start request can retry.
        if (status != SceneEventProgressStatus.Started)
        {
            SceneManager.sceneLoaded -= OnGameSceneLoaded;
            isLoadingGameScene = false;
            Debug.LogError($"[DedicatedServerManager] 加载 {GameSceneName} 失败: {status}");
        }
    }

    private void OnGameSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Other scenes loading in the meantime leave the handler attached and waiting.
        if (scene.name != GameSceneName) return;
        SceneManager.sceneLoaded -= OnGameSceneLoaded;

        // 等一帧：场景内的 NetworkObject 完成 Spawn 后再开始选英雄
        StartCoroutine(StartHeroSelectionNextFrame());
    }

    private IEnumerator StartHeroSelectionNextFrame()
    {
        yield return null;
        isLoadingGameScene = false;

        // The flag is already cleared at this point, so a failed check here still allows a new
        // start request.
        if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer) yield break;
        if (HeroSelectionManager.Instance == null)
        {
            Debug.LogError("[DedicatedServerManager] GameScene 中没有 HeroSelectionManager，无法开始英雄选择");
            yield break;
        }

        Debug.Log("[DedicatedServerManager] GameScene 已加载，服务器开始英雄选择");
        HeroSelectionManager.Instance.StartHeroSelection();
    }

    // ==================== 结束后重置 ====================

    /// <summary>
    /// 对局结束后重置专用服务器：回到 RoomScene，房间清空，等待玩家重新连接。
    /// Host 不处理（Host 玩家自己从结算面板返回大厅）。
    /// </summary>
    public void ResetToRoom()
    {
        NetworkManager netManager = NetworkManager.Singleton;
        if (netManager == null || !netManager.IsServer || netManager.IsHost) return;

        Debug.Log($"[DedicatedServerManager] 对局结束，服务器返回 {RoomSceneName}");

        // 本局的被动 / Buff 订阅不能带进下一局
        GameEvents.ClearAll();

        // 断开本局玩家：他们留在结算面板，点「返回大厅」时会断线并重新连接；
        // 不断开的话下面的换场景会把他们一起拉回 RoomScene
        var clientIds = new List<ulong>(netManager.ConnectedClients.Keys);
        // The client IDs were copied into a list first, so disconnecting does not modify the
        // collection being iterated; the server's own ID is skipped.
        foreach (ulong clientId in clientIds)
        {
            if (clientId == NetworkManager.ServerClientId) continue;
            netManager.DisconnectClient(clientId);
        }

        // 本局的 NetworkPlayer 设置了 DontDestroyWithOwner，不会随玩家断开或换场景消失，手动销毁
        foreach (NetworkPlayer np in NetworkPlayer.GetAllPlayers())
        {
            if (np != null && np.NetworkObject != null && np.NetworkObject.IsSpawned)
            {
                np.NetworkObject.Despawn(true);
            }
        }

        // 房间列表保存在 RoomRpcHandler 里，新加载的 RoomScene 中的 RoomRpcHandler Spawn 时会清空
        RoomManager.Instance?.ClearLocalRoomList();

        // A failed load is only logged; clients are already disconnected and players despawned by
        // this point.
        SceneEventProgressStatus status = netManager.SceneManager.LoadScene(RoomSceneName, LoadSceneMode.Single);
        if (status != SceneEventProgressStatus.Started)
        {
            Debug.LogError($"[DedicatedServerManager] 加载 {RoomSceneName} 失败: {status}");
        }
    }
}
