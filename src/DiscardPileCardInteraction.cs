/*
 * Shows the tooltip for a discard-pile card's data while the pointer is over it and hides it on
 * exit, using the event system's pointer callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 弃牌堆卡牌放大显示组件
/// 用于在弃牌堆堆叠时实现鼠标悬浮放大效果
/// </summary>
public class DiscardPileCardInteraction : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public CardDisplay display;

    private void Awake()
    {
        // Falls back to a CardDisplay on the same object when none was assigned in the inspector.
        if (display == null)
        {
            display = GetComponent<CardDisplay>();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (TooltipManager.Instance != null && display != null)
        {
            TooltipManager.Instance.Show(display.cardData);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (TooltipManager.Instance != null)
        {
            TooltipManager.Instance.Hide();
        }
    }
}
