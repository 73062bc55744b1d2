/*
 * Enlarges and raises a card while the pointer is over it and shows its CardData in the
 * InfoPanelController, undoing all of it on exit. Start sets up a Canvas and a GraphicRaycaster so
 * the card can sort above its siblings without changing the hierarchy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("悬停表现")]
    [Tooltip("鼠标悬停时的放大倍数，1.0 表示原原本大小")]
    public float hoverScale = 1.2f;
    
    [Header("层级设置")]
    [Tooltip("悬停时卡牌的层级顺序，越大越靠前")]
    public int hoverSortingOrder = 99;
    
    private CardDisplay cardDisplay;
    private Outline outlineComponent;
    /// <summary>
    /// Scale captured in Start, which exit restores. With hoverScale 1.2, a scale of 1 becomes 1.2
    /// on hover and returns to 1.
    /// </summary>
    private Vector3 originalScale;
    private Canvas cardCanvas;

    void Start()
    {
        cardDisplay = GetComponent<CardDisplay>();
        outlineComponent = GetComponent<Outline>();
        
        // 添加 Canvas 组件用于层级控制（如果不存在）
        cardCanvas = GetComponent<Canvas>();
        if (cardCanvas == null)
        {
            // Ensures a Canvas exists. It follows the parent's sorting while overrideSorting is
            // false.
            cardCanvas = gameObject.AddComponent<Canvas>();
        }
        
        // 添加 GraphicRaycaster（如果不存在）
        if (GetComponent<GraphicRaycaster>() == null)
        {
            gameObject.AddComponent<GraphicRaycaster>();
        }
        
        // 禁用子 Canvas 的 overrideSorting（如果有）
        if (cardCanvas != null)
        {
            cardCanvas.overrideSorting = false;
        }
        
        // 记录原始缩放值
        originalScale = transform.localScale;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // 悬停时放大
        transform.localScale = originalScale * hoverScale;
        
        // 使用 Canvas 控制层级（优先使用 Canvas）
        if (cardCanvas != null)
        {
            cardCanvas.overrideSorting = true;
            // While overrideSorting is on, hoverSortingOrder 99 draws the card in front of
            // siblings with lower orders.
            cardCanvas.sortingOrder = hoverSortingOrder;
        }
        
        // 启用悬停 Outline
        if (outlineComponent != null)
        {
            outlineComponent.enabled = true;
        }

        InfoPanelController.EnsureInstance();
        // The info panel shows only when a CardDisplay with card data was found on this object.
        if (InfoPanelController.Instance != null && cardDisplay != null && cardDisplay.cardData != null)
        {
            InfoPanelController.Instance.ShowCardInfo(cardDisplay.cardData);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // 恢复原始缩放
        transform.localScale = originalScale;
        
        // 重置 Canvas 层级
        if (cardCanvas != null)
        {
            cardCanvas.overrideSorting = false;
        }
        
        // 禁用悬停 Outline
        if (outlineComponent != null)
        {
            outlineComponent.enabled = false;
        }

        // Exit does not call EnsureInstance; with no panel there is nothing to hide.
        if (InfoPanelController.Instance != null)
        {
            InfoPanelController.Instance.HideCardInfo();
        }
    }
}
