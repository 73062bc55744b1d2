/*
 * Marks one layout seat on the battlefield. It carries the seat number, a hand panel transform
 * and, at runtime, the NetworkPlayer it displays. BindToPlayer stores the player and also accepts
 * null, which clears the binding without logging.
 */
using UnityEngine;

/// <summary>
/// 战场上一个座位的锚点（场景对象）：英雄副本生成在它下面
/// seatId 是布局座位：本地玩家固定在 1（下方），远端玩家在 3（上方）
/// </summary>
public class PlayerUIAnchor : MonoBehaviour
{
    [Header("布局座位号")]
    public int seatId;

    [Header("手牌区域（飞牌动画的起点/终点）")]
    public Transform handPanel;

    [Header("绑定的网络玩家（运行时）")]
    public NetworkPlayer boundPlayer;

    /// <summary>
    /// 记录此锚点显示的网络玩家（HeroSelectionManager 在生成英雄副本前调用）
    /// </summary>
    public void BindToPlayer(NetworkPlayer np)
    {
        boundPlayer = np;
        if (np != null)
        {
            Debug.Log($"[PlayerUIAnchor] {gameObject.name}(seatId={seatId}) 绑定玩家 seatId={np.networkSeatId.Value}, owner={np.OwnerClientId}");
        }
    }
}
