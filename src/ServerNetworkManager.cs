using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;

public class ServerNetworkManager : MonoBehaviour
{
    
}
