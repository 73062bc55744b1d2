using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 动态间距：子物体（手牌）少时按 maxSpacing 排开，多到放不下时缩小间距（可为负，即重叠），
/// 保证全部落在容器宽度内。配合同物体上的 GridLayoutGroup 使用。
/// HandManager 飞牌时按 cellSize.x + maxSpacing 估算下一张牌的位置。
/// </summary>
public class DynamicLayoutSpacing : MonoBehaviour
{
    [Header("格子尺寸（单张卡牌大小）")]
    public Vector2 cellSize = new Vector2(100f, 140f);

    [Header("最大间距")]
    public float maxSpacing = 10f;

    private int lastChildCount = -1;
    private float lastWidth = -1f;

    void Update()
    {
        GridLayoutGroup layout = GetComponent<GridLayoutGroup>();
        RectTransform rect = GetComponent<RectTransform>();
        if (layout == null || rect == null) return;

        int count = transform.childCount;
        float width = rect.rect.width;
        if (count == lastChildCount && Mathf.Approximately(width, lastWidth)) return;
        lastChildCount = count;
        lastWidth = width;

        float spacing = maxSpacing;
        if (count > 1 && width > 0f)
        {
            // 可用宽度 = 总宽 - 左右边距；n 张牌占 n 个格子 + (n-1) 个间距
            float padding = layout.padding.left + layout.padding.right;
            float fitSpacing = (width - padding - count * cellSize.x) / (count - 1);
            spacing = Mathf.Min(maxSpacing, fitSpacing);
        }

        layout.cellSize = cellSize;
        layout.spacing = new Vector2(spacing, layout.spacing.y);
    }
}
