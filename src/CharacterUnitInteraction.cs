/*
 * Gives a UI character unit its hover, click and target-highlight behaviour. Hover enlarges the
 * unit and shows a yellow outline, but only while SetTargetHighlight has not marked it as a
 * target. SetTargetHighlight stores two targeting flags and switches the outline to orange for
 * selected, cyan for selectable, or off. A click opens the character panel, then sends the unit's
 * seat id to skill targeting, to card targeting during the Play phase, or to hero selection, in
 * that order. The outline exists only when the object has a Graphic.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;
using TMPro;

using UnityEngine.EventSystems; // Required

public class CharacterUnitInteraction : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("Hover Settings")]
    public float hoverScale = 1.1f;
    public Color outlineColor = Color.yellow;
    public float outlineWidth = 3f;

    /// <summary>
    /// Captured once in Start, so hover always scales from this value, never from the current
    /// scale: with hoverScale 1.1 and an original scale of 1, repeated enter events keep the scale
    /// at 1.1.
    /// </summary>
    private Vector3 originalScale;
    private Outline outline;

    // --- For Card Targeting ---
    public CombatUnit combatUnit; // Reference to this unit's data.
    /// <summary>
    /// These two flags are set only by SetTargetHighlight, and they stop hover from changing the
    /// outline.
    /// </summary>
    private bool isTargetSelectable;
    private bool isTargetSelected;

    private void Start()
    {
        // Start also replaces any combatUnit set in the Inspector with the CombatUnit on this
        // GameObject, which is null if there is none.
        originalScale = transform.localScale;

        // Initialize combatUnit reference
        combatUnit = GetComponent<CombatUnit>();

        // Find or add Outline component
        outline = GetComponent<Outline>();
        // UI Outline draws around a Graphic, so without one the outline stays null and every
        // highlight branch below is skipped.
        if (outline == null && GetComponent<Graphic>() != null)
        {
            outline = gameObject.AddComponent<Outline>();
            outline.effectColor = outlineColor;
            outline.effectDistance = new Vector2(outlineWidth, outlineWidth);
            // Starting disabled means only hover or targeting ever turns the outline on.
            outline.enabled = false;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Scale up slightly for hover effect
        transform.localScale = originalScale * hoverScale;
        // Only show outline when NOT in targeting mode
        if (outline != null && !isTargetSelectable && !isTargetSelected)
        {
            // The colour is reset here because targeting may have left the outline orange or cyan.
            outline.effectColor = outlineColor;
            outline.enabled = true;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        transform.localScale = originalScale;
        // Only hide outline if not in targeting mode
        if (outline != null && !isTargetSelectable && !isTargetSelected)
        {
            // A targeting outline stays on after the pointer leaves.
            outline.enabled = false;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Without a CombatUnit a click does nothing at all, and no panel is shown either.
        if (combatUnit == null) return;

        // 确保Instance存在后再显示面板（先于选人处理，使再次点击同一英雄时面板收起）
        CharacterTooltipController.EnsureInstance();

        // 显示角色面板
        if (combatUnit.data != null && CharacterTooltipController.Instance != null)
        {
            CharacterTooltipController.Instance.ShowCharacterPanel(combatUnit.data);
        }

        // 如果处于技能释放模式，将点击事件转发给SkillManager
        if (SkillManager.Instance != null && SkillManager.Instance.isSkillMode)
        {
            // Seat ids of 0 or below are ignored, but skill mode still consumes the click, so hero
            // selection is not reached.
            if (combatUnit.seatId > 0)
            {
                SkillManager.Instance.SelectTarget(combatUnit.seatId);
            }

        }
        // 如果处于卡牌目标选择模式，将点击事件转发给HandManager
        else if (HandManager.Instance != null && HandManager.Instance.SelectedCount > 0 &&
            combatUnit.seatId > 0 &&
            TurnManager.Instance != null &&
            TurnManager.Instance.currentPhase.Value == TurnPhase.Play)
        {
            // Card targeting needs at least one selected card, a positive seat id and the Play
            // phase; if any of these fails, the click falls through to hero selection.
            HandManager.Instance.SelectCardTarget(combatUnit.seatId);
        }
        // 否则，执行英雄选择逻辑（仅在选人阶段）
        else if (HeroSelectionManager.Instance != null)
        {
            HeroSelectionManager.Instance.OnHeroClicked(this);
        }
    }

    // --- Target Selection Highlight Methods ---
    public void SetTargetHighlight(bool isSelectable, bool isSelected)
    {
        isTargetSelectable = isSelectable;
        isTargetSelected = isSelected;

        Debug.Log($"[CharacterUnitInteraction] SetTargetHighlight: obj={gameObject.name}, selectable={isSelectable}, selected={isSelected}");

        // Try to find Outline if not set
        if (outline == null)
        {
            outline = GetComponent<Outline>();
            if (outline == null && GetComponent<Graphic>() != null)
            {
                outline = gameObject.AddComponent<Outline>();
                // An outline added here is neither disabled first nor given a colour at this
                // point, because the branches below set both right away.
                outline.effectDistance = new Vector2(outlineWidth, outlineWidth);
            }
        }

        if (outline == null) return;

        // Selected is checked first, so when both flags are true the outline is orange.
        if (isSelected)
        {
            // Selected target - orange highlight
            outline.effectColor = new Color(1f, 0.5f, 0f, 1f);
            outline.enabled = true;
        }
        else if (isSelectable)
        {
            // Selectable target - cyan highlight
            outline.effectColor = new Color(0f, 1f, 1f, 0.8f);
            outline.enabled = true;
        }
        else
        {
            // No highlight
            outline.enabled = false;
        }
    }
}
