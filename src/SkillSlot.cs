/*
 * UI slot that shows a skill's name and icon. On pointer hover it asks the shared tooltip
 * controller to show or hide that skill's details.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("UI 组件")]
    public Image skillIcon;
    public Text skillName;

    /// <summary>
    /// Set by Setup and read on hover, so Setup must run before the pointer events fire.
    /// </summary>
    private SkillData currentSkill;

    public void Setup(SkillData data)
    {
        currentSkill = data;

        if (skillName != null)
        {
            skillName.text = data.skillName;
        }

        // With no icon, the image keeps its previous sprite and enabled state.
        if (skillIcon != null && data.icon != null)
        {
            skillIcon.sprite = data.icon;
            skillIcon.enabled = true;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Slots whose skill has an empty name show no tooltip, but exit still hides it.
        if (string.IsNullOrEmpty(currentSkill.skillName)) return;

        // EnsureInstance runs before Instance so the controller exists on first use.
        CharacterTooltipController.EnsureInstance();
        CharacterTooltipController.Instance.ShowSkillDetail(currentSkill);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CharacterTooltipController.EnsureInstance();
        CharacterTooltipController.Instance.HideSkillDetail();
    }
}
