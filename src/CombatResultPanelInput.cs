/*
 * Reads keyboard input each frame to open and close the result and settings panels through
 * PanelManager. It refuses to open either one while the other is open and shows a tip instead. It
 * also polls the turn state every frame. When the local player must respond in the counter phase
 * but holds no card with id 41, it counts down the configured delay and then asks the server once
 * to end the phase early.
 */
using UnityEngine;

/// <summary>
/// 战斗结算面板输入处理 — 挂载在 Canvas 上
/// 
/// 功能：
///   Tab   — 切换战斗结算面板开关
///   ESC   — 切换设置面板（依赖面板互斥：结算面板打开时无法打开设置，反之亦然）
///   自动跳过反制阶段 — 当玩家处于反制阶段且手牌中无反制牌时，
///                        经过设置的延迟秒数后自动结束反制阶段。
///                        有反制牌时立即取消倒计时，留给手动操作。
/// </summary>
public class CombatResultPanelInput : MonoBehaviour
{
    // ============================================================
    //  自动跳过反制阶段 — 状态变量
    // ============================================================
    private bool  isAutoSkipping   = false;
    /// <summary>
    /// These three fields form one countdown. isAutoSkipping marks that it has started,
    /// autoSkipTimer holds the seconds left, and autoSkipTriggered stops the server call from
    /// repeating until a failed condition resets everything.
    /// </summary>
    private float autoSkipTimer    = 0f;
    private bool  autoSkipTriggered = false;

    void Update()
    {
        // ========== Tab 键：切换战斗结算面板 ==========
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // 如果设置面板正打开，禁止打开结算面板
            if (PanelManager.Instance != null && PanelManager.Instance.IsOpen("SettingPanel"))
            {
                ShowTip("战绩面板无法打开，请先关闭设置面板");
                // Returning here also skips the Escape check and the auto-skip update for this
                // frame.
                return;
            }

            // Makes sure a result panel instance exists before toggling it, so the first Tab press
            // works even if the panel was never opened.
            CombatResultPanel.EnsureInstance();
            CombatResultPanel.Instance?.TogglePanel();
        }

        // ========== ESC 键：切换设置面板 ==========
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (PanelManager.Instance == null) return;

            if (PanelManager.Instance.IsOpen("SettingPanel"))
            {
                // 设置面板已打开 → 直接关闭
                PanelManager.Instance.Close("SettingPanel");
            }
            else
            {
                // 结算面板打开时，禁止打开设置面板
                if (PanelManager.Instance.IsOpen("CombatResultPanel"))
                {
                    ShowTip("设置面板无法打开，请先关闭战绩面板");
                    return;
                }
                // 打开设置面板
                PanelManager.Instance.Open("SettingPanel");
            }
        }

        // ========== 自动跳过反制阶段 ==========
        UpdateAutoSkip();
    }

    /// <summary>
    /// 提供给 UI 按钮的公共方法 — 点击按钮开关战绩面板（与 Tab 键功能相同）
    /// </summary>
    public void OnClickOpenPanel()
    {
        // 与 Tab 键相同的互斥检查
        if (PanelManager.Instance != null && PanelManager.Instance.IsOpen("SettingPanel"))
        {
            ShowTip("战绩面板无法打开，请先关闭设置面板");
            return;
        }

        CombatResultPanel.EnsureInstance();
        CombatResultPanel.Instance?.TogglePanel();
    }

    /// <summary>通过 NetworkPlayer 通知显示提示</summary>
    private void ShowTip(string msg)
    {
        // Without a local networked player, the tip only goes to the log.
        if (NetworkPlayer.LocalInstance != null)
            NetworkPlayer.LocalInstance.ShowSkillTip(msg);
        else
            Debug.Log("[PanelInput] " + msg);
    }

    // ============================================================
    //  HasCounterCard — 检查手牌中是否有憋气牌 (cardId 41)
    // ============================================================
    private bool HasCounterCard()
    {
        NetworkPlayer player = NetworkPlayer.LocalInstance;
        if (player == null) return false;

        for (int i = 0; i < player.HandCards.Count; i++)
        {
            if (player.HandCards[i].cardId == 41)
                return true;
        }
        return false;
    }

    // ============================================================
    //  GetAutoSkipDelay — 从 SettingPanelController 读取延迟
    // ============================================================
    private int GetAutoSkipDelay()
    {
        if (SettingPanelController.Instance != null)
            return SettingPanelController.Instance.autoSkipDelay;
        // 0 means off, because UpdateAutoSkip treats any delay under 3 seconds as disabled.
        return 0; // 默认关闭
    }

    // ============================================================
    //  UpdateAutoSkip — 核心轮询（每帧调用）
    // ============================================================
    private void UpdateAutoSkip()
    {
        float delay = GetAutoSkipDelay();

        // 自动跳过开关关闭 → 重置并返回
        if (delay < 3f)
        {
            // Settings of 1 or 2 are therefore ignored in the same way as 0.
            ResetAutoSkip();
            return;
        }

        // 条件检查 1：阶段必须是反制阶段
        bool counterPhase = TurnManager.Instance != null &&
                            TurnManager.Instance.currentPhase.Value == TurnPhase.OutOfTurnPlay;
        if (!counterPhase)
        {
            ResetAutoSkip();
            return;
        }

        // 条件检查 2：是被攻击玩家且在反制模式
        //   主动玩家无需响应反制 → 不触发（即使手牌没有憋气牌）
        bool isCounterMode = HandManager.Instance != null && HandManager.Instance.isCounterMode;
        if (!isCounterMode)
        {
            // 非被攻击者 → 静默重置（不显示提示）
            isAutoSkipping = false;
            autoSkipTimer = 0f;
            autoSkipTriggered = false;
            return;
        }

        // 条件检查 3：被攻击者手牌中有憋气牌 → 阻止倒计时
        if (HasCounterCard())
        {
            // Holding a counter card cancels any running countdown. If the card later leaves the
            // hand, the countdown restarts from the full delay.
            ResetAutoSkip();
            return;
        }

        // 开始倒计时（首次进入条件满足时）
        if (!isAutoSkipping)
        {
            isAutoSkipping = true;
            // The timer is loaded only on the first qualifying frame. For example, with a delay of
            // 5 it drops by each frame's deltaTime and fires after about 5 seconds.
            autoSkipTimer = delay;
            autoSkipTriggered = false;
        }

        // 倒计时递减，到零后自动结束反制阶段
        if (!autoSkipTriggered)
        {
            autoSkipTimer -= Time.deltaTime;
            if (autoSkipTimer <= 0f)
            {
                // Marked before the RPC so the request is sent once per qualifying stretch, not on
                // every later frame of the same phase.
                autoSkipTriggered = true;
                NetworkPlayer.LocalInstance?.EndPlayPhaseEarlyServerRpc();
                Debug.Log("[PanelInput] 无反制牌，自动跳过反制阶段");
            }
        }
    }

    private void ResetAutoSkip()
    {
        isAutoSkipping    = false;
        autoSkipTimer     = 0f;
        autoSkipTriggered = false;
    }
}
