/*
 * Pointer handler on a buff icon: on enter it asks the tooltip singleton to show this buff's type,
 * seat and value, and on exit it hides the tooltip. Both calls are skipped when no tooltip
 * controller exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BuffHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public BuffType myType;
    public int seatId;

    public int buffValue;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (BuffTooltipController.Instance != null)
        {
            BuffTooltipController.Instance.ShowBuff(myType, seatId, buffValue);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (BuffTooltipController.Instance != null)
        {
            BuffTooltipController.Instance.HideBuff();
        }
    }
}
