/*
 * Forwards pointer events on a card: hover shows or hides TooltipManager with the card's data, and
 * a click passes the card's GameObject to HandManager. Showing and clicking are skipped while
 * isDragging is true, but hiding is not.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UIElements;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(RectTransform))]
public class CardInteraction : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public CardDisplay display;
    private bool isDragging;

    private void Awake()
    {
        // Falls back to a CardDisplay on the same object when none was assigned.
        if (display == null)
        {
            display = GetComponent<CardDisplay>();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isDragging) return;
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

    public void OnPointerClick(PointerEventData eventData)
    {
        if (isDragging) return;

        // 点击牌时通知手牌管理器
        if (HandManager.Instance != null)
        {
            HandManager.Instance.OnCardClicked(gameObject);
        }
    }
}
