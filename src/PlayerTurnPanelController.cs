/*
 * Runs the local player's turn bar. Confirm and cancel go to HandManager, end turn sends
 * EndPlayPhaseEarlyServerRpc through the local NetworkPlayer, and the other members only write
 * text. The end-turn button starts disabled, and UpdatePhase enables it only in the Play phase of
 * the player's own turn. The seat ID and turn-order position are stored separately, and
 * RefreshSeatText rebuilds the seat line from both whenever either changes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 回合操作栏（本地玩家）
/// - 确定 / 取消：出牌、弃牌的确认与取消（交给 HandManager）
/// - 结束回合：请求服务器提前结束出牌阶段（反制窗口中 = 跳过反制）
/// - 提示条：所有 ShowSkillTip / 本地提示最终都显示在这里
/// - 座位号、行动顺序、当前阶段、我的回合数
/// </summary>
public class PlayerTurnPanelController : MonoBehaviour
{
    public static PlayerTurnPanelController Instance;

    [Header("按钮")]
    public Button confirmButton;   // 确定（出牌/弃牌）
    public Button cancelButton;    // 取消选择
    public Button endTurnButton;   // 结束回合

    [Header("文本")]
    public Text tipText;        // 提示条
    public Text phaseText;      // 当前阶段
    public Text seatText;       // 座位号 + 行动顺序
    public Text turnCountText;  // 我的回合数

    /// <summary>
    /// Zero or below means not set; RefreshSeatText then shows a dash for the seat and leaves out
    /// the order.
    /// </summary>
    private int mySeatId;
    private int mySeatOrder;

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

    private void Start()
    {
        if (confirmButton != null)
        {
            confirmButton.onClick.AddListener(OnClickConfirm);
            confirmButton.interactable = false; // 未选牌时不可点
        }
        if (cancelButton != null)
        {
            cancelButton.onClick.AddListener(OnClickCancel);
        }
        if (endTurnButton != null)
        {
            endTurnButton.onClick.AddListener(OnClickEndTurn);
            endTurnButton.interactable = false; // 轮到自己出牌时由 UpdatePhase 打开
        }
    }

    // ==================== 按钮回调 ====================

    private void OnClickConfirm()
    {
        HandManager.Instance?.OnClickConfirmBtn();
    }

    private void OnClickCancel()
    {
        HandManager.Instance?.OnClickCancelBtn();
    }

    private void OnClickEndTurn()
    {
        // Without a local player there is nothing to send the request through, so the click only
        // logs a warning.
        if (NetworkPlayer.LocalInstance == null)
        {
            Debug.LogWarning("[PlayerTurnPanel] 本地玩家不存在，无法结束回合");
            return;
        }
        Debug.Log("[PlayerTurnPanel] 点击结束回合");
        NetworkPlayer.LocalInstance.EndPlayPhaseEarlyServerRpc();
    }

    // ==================== 显示 ====================

    /// <summary>
    /// 显示提示（提示条只保留最新一条）
    /// </summary>
    public void ShowTip(string message)
    {
        Debug.Log($"[PlayerTurnPanel] 提示: {message}");
        if (tipText != null)
        {
            // Overwrites the previous tip; when no text field is assigned, the message is still
            // logged.
            tipText.text = message;
        }
    }

    /// <summary>本回合轮次中自己的行动顺序（从1开始）</summary>
    public void SetMySeatOrder(int turnOrderPosition)
    {
        mySeatOrder = turnOrderPosition;
        RefreshSeatText();
    }

    public void SetMySeatId(int seatId)
    {
        mySeatId = seatId;
        RefreshSeatText();
    }

    /// <summary>
    /// 显示当前阶段；只有轮到自己的出牌阶段才能点「结束回合」
    /// （反制窗口中由 TurnManager 单独为反制者打开）
    /// </summary>
    public void UpdatePhase(TurnPhase phase, bool isMyTurn)
    {
        if (phaseText != null)
        {
            phaseText.text = isMyTurn ? $"{GetPhaseName(phase)}（我的回合）" : $"{GetPhaseName(phase)}（对手回合）";
        }
        if (endTurnButton != null)
        {
            // Any phase other than Play, or another player's turn, disables the button.
            endTurnButton.interactable = isMyTurn && phase == TurnPhase.Play;
        }
    }

    public void UpdateMyTurnCount(int count)
    {
        if (turnCountText != null)
        {
            turnCountText.text = $"第 {count} 回合";
        }
    }

    private void RefreshSeatText()
    {
        if (seatText == null) return;
        string seat = mySeatId > 0 ? $"座位 {mySeatId}" : "座位 -";
        // Seat 2 with order 3 shows the seat followed by the third acting position; with order 0,
        // only the seat part is shown.
        seatText.text = mySeatOrder > 0 ? $"{seat} · 第 {mySeatOrder} 位行动" : seat;
    }

    private static string GetPhaseName(TurnPhase phase)
    {
        switch (phase)
        {
            case TurnPhase.Waiting: return "等待开始";
            case TurnPhase.Prepare: return "准备阶段";
            case TurnPhase.Play: return "出牌阶段";
            case TurnPhase.Discard: return "弃牌阶段";
            case TurnPhase.OutOfTurnPlay: return "反制阶段";
            case TurnPhase.GameOver: return "游戏结束";
            // Any phase not listed above falls through to the placeholder label.
            default: return "无";
        }
    }
}
