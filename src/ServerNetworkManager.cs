/*
 * Starts a dedicated server on scene start when running in batch mode. It reuses or creates a
 * persistent NetworkManager with a transport, binds it to all interfaces on a fixed port, and
 * calls StartServer once. Non-batch runs leave everything untouched, and so does a manager that is
 * already listening.
 */
using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;

/// <summary>
/// 专用服务器启动器：以 -batchmode 运行时（无界面的专用服务器），
/// 没有 NetworkManager 就创建一个（同 UIManager.Start），监听 0.0.0.0:7777 并 StartServer。
/// 开局加载 GameScene、结束后返回 RoomScene 由 DedicatedServerManager 负责。
/// </summary>
public class ServerNetworkManager : MonoBehaviour
{
    
    private const string ListenAddress = "0.0.0.0";
    private const ushort ServerPort = 7777;

    private void Start()
    {
        // 只有专用服务器（batch mode）才自动开服；普通客户端由 UIManager 的按钮选择 Host / Client
        if (!Application.isBatchMode) return;

        NetworkManager netManager = NetworkManager.Singleton;
        // 对局结束返回 RoomScene 时服务器仍在运行，不重复启动
        if (netManager != null && netManager.IsListening) return;

        if (netManager == null)
        {
            GameObject netObj = new GameObject("NetworkManager");
            netManager = netObj.AddComponent<NetworkManager>();
            netObj.AddComponent<UnityTransport>();
            // Keeping the object across scene loads is what lets the listening check above skip a
            // second start later.
            DontDestroyOnLoad(netObj);
            Debug.Log("[ServerNetworkManager] 创建 NetworkManager");
        }
        // Lets clients connect without the strict same-prefab-list check.
        netManager.NetworkConfig.ForceSamePrefabs = false;

        UnityTransport transport = netManager.GetComponent<UnityTransport>();
        if (transport == null)
        {
            transport = netManager.gameObject.AddComponent<UnityTransport>();
        }
        transport.SetConnectionData(ListenAddress, ServerPort);

        if (!netManager.StartServer())
        {
            Debug.LogError("[ServerNetworkManager] StartServer() 失败！");
            return;
        }
        Debug.Log($"[ServerNetworkManager] 专用服务器已启动，监听 {ListenAddress}:{ServerPort}");
    }
}
