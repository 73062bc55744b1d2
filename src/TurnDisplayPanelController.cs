/*
 * Shows the current phase countdown as a whole number of seconds in a single text field.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 阶段倒计时显示（挂在 PanelManager 面板 "TurnDisplayPanel" 上，英雄选择结束后打开）
/// TurnManager.phaseTimeRemaining 每次变化都会调用 UpdatePhaseTimer
/// </summary>
public class TurnDisplayPanelController : MonoBehaviour
{
    public static TurnDisplayPanelController Instance;

    [Header("倒计时文本")]
    public Text timerText;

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

    /// <summary>显示剩余整秒数（向上取整，与英雄选择倒计时一致）</summary>
    public void UpdatePhaseTimer(float secondsLeft)
    {
        if (timerText == null) return;
        // Negative time clamps to 0 and fractions round up, so 2.1 seconds shows 3 and -0.5 shows
        // 0.
        timerText.text = Mathf.CeilToInt(Mathf.Max(0f, secondsLeft)).ToString();
    }
}
