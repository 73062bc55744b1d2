/*
 * Keeps the auto-skip delay in whole seconds in sync with a slider and a label. The slider's
 * changes update the stored value and the label, and values below 3 mean the feature is off.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 设置面板（PanelManager 面板 "SettingPanel"，ESC 开关）
/// autoSkipDelay：反制阶段手里没有无懈可鸡时，等待多少秒自动跳过；小于3表示关闭
/// （由 CombatResultPanelInput 读取）
/// </summary>
public class SettingPanelController : MonoBehaviour
{
    public static SettingPanelController Instance;

    [Header("自动跳过反制（秒，<3 为关闭）")]
    public int autoSkipDelay = 0;

    [Header("UI 绑定")]
    public Slider autoSkipSlider;
    public Text autoSkipText;

    private void Awake()
    {
        Instance = this;

        if (autoSkipSlider != null)
        {
            // 以滑条当前值为准
            autoSkipDelay = Mathf.RoundToInt(autoSkipSlider.value);
            autoSkipSlider.onValueChanged.AddListener(OnAutoSkipSliderChanged);
        }
        RefreshAutoSkipText();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void OnAutoSkipSliderChanged(float value)
    {
        autoSkipDelay = Mathf.RoundToInt(value);
        RefreshAutoSkipText();
        Debug.Log($"[SettingPanel] 自动跳过反制延迟 = {autoSkipDelay}{(autoSkipDelay < 3 ? "（关闭）" : "秒")}");
    }

    private void RefreshAutoSkipText()
    {
        if (autoSkipText == null) return;
        // A delay of 2 shows the off label and 3 shows three seconds; the log line uses the same
        // threshold.
        autoSkipText.text = autoSkipDelay < 3 ? "自动跳过：关闭" : $"自动跳过：{autoSkipDelay} 秒";
    }
}
