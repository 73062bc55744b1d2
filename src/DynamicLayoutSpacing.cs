using UnityEngine;

/// <summary>
/// 手牌区的动态间距设置：HandManager 飞牌时按 cellSize.x + maxSpacing 估算下一张牌的位置
/// </summary>
public class DynamicLayoutSpacing : MonoBehaviour
{
    [Header("格子尺寸（单张卡牌大小）")]
    public Vector2 cellSize = new Vector2(100f, 140f);

    [Header("最大间距")]
    public float maxSpacing = 10f;
}
