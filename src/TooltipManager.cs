/*
 * Shows a card's name, description and cost in a panel that follows the mouse while active and is
 * clamped inside the right and bottom screen edges. Show fills the texts and rebuilds the layout
 * so the size read in Update fits the new text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// 卡牌 Tooltip 管理器（单例）
/// 功能：跟随鼠标显示卡牌详情
/// </summary>
public class TooltipManager : MonoBehaviour
{
    [Header("UI 组件")]
    public RectTransform tooltipRect;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI descText;
    public TextMeshProUGUI costText;

    [Header("参数")]
    public Vector2 offset = new Vector2(15f, -15f);
    public float padding = 10f;

    public static TooltipManager Instance;

    private Canvas parentCanvas;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Destroy is deferred, so a duplicate still runs the rest of Awake and deactivates
            // itself.
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }

        // 缓存父级 Canvas
        parentCanvas = GetComponentInParent<Canvas>();

        // 初始状态：隐藏整个 Tooltip
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// 显示卡牌详情
    /// </summary>
    public void Show(CardData data)
    {
        gameObject.SetActive(true);
        titleText.text = data.cardName;
        descText.text = data.description;
        costText.text = data.cost.ToString();

        // 强制立即重算布局，确保 rect.width / height 是最新值
        LayoutRebuilder.ForceRebuildLayoutImmediate(tooltipRect);
    }

    /// <summary>
    /// 隐藏 Tooltip
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (!gameObject.activeSelf) return;

        Vector2 pos = (Vector2)Input.mousePosition + offset;

        // ── 边界检测（只在当前可见时才生效，此时尺寸已更新）──
        float w = tooltipRect.rect.width * parentCanvas.scaleFactor;
        // Rect sizes are in canvas units, and multiplying by the scale factor turns them into
        // screen pixels to compare with the mouse.
        float h = tooltipRect.rect.height * parentCanvas.scaleFactor;

        // Example: screen width 1920, padding 10, width 300 and mouse x 1700 give pos.x 1715.
        // Since 2015 exceeds 1910, x becomes 1610.
        if (pos.x + w > Screen.width - padding)
            pos.x = Screen.width - w - padding;
        // pos.y - h is treated as the bottom edge, so it is lifted to h + padding.
        if (pos.y - h < padding)
            pos.y = h + padding;

        transform.position = pos;
    }
}
