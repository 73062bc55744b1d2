/*
 * Mirrors one opponent's CombatUnit onto a UI panel: HP and PP sliders, a row of shield icons,
 * card backs for the hand, trap icons, stat labels and buffs. Each frame, Update compares the
 * unit's values with cached copies and redraws only the groups whose values changed, while
 * BindCombatUnit and ForceUpdateUI redraw everything. Panels register by PanelPosition in a static
 * map, and also in an Instance property that the last panel to run Awake wins. A click routes to
 * skill or card target selection and then opens the character tooltip. During targeting,
 * SetTargetHighlight tints the panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Controls the other player display panel
/// </summary>
public class OtherPlayerPanelController : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Each list owns the icons this panel instantiated, in creation order. SyncGridCount,
    /// UpdateHandCardCount and ClearAll keep each list matched with the objects spawned into its
    /// grid.
    /// </summary>
    private readonly List<GameObject> dpObjects = new List<GameObject>();
    private readonly List<GameObject> trapObjects = new List<GameObject>();
    private readonly List<GameObject> buffObjects = new List<GameObject>();
    private readonly List<GameObject> handObjects = new List<GameObject>();
    
    // Cached values to skip redundant checks
    private int _lastDP = -1;
    /// <summary>
    /// -1 means "not yet seen", so any real value differs from it and triggers a redraw on the next
    /// Update.
    /// </summary>
    private int _lastShadowDP = -1;
    private int _lastHP = -1;
    private int _lastPP = -1;
    private int _lastHandCount = -1;
    private int _lastAtk = -1;
    private int _lastDef = -1;
    private int _lastAp = -1;
    private int _lastMDef = -1;

    /// <summary>
    /// Cast to int, these values are the keys of instancesByPosition: Opposite is 0, Right is 1 and
    /// Left is 2.
    /// </summary>
    public enum PanelPosition { Opposite, Right, Left }

    /// <summary>
    /// Static dictionary for lookup OtherPlayerPanelController by PanelPosition enum value.
    /// Allows O(1) lookup from CombatUnit.panelPosition.
    /// </summary>
    private static Dictionary<int, OtherPlayerPanelController> instancesByPosition = new Dictionary<int, OtherPlayerPanelController>();

    /// <summary>
    /// Singleton accessor for the instance - simplifies scene references
    /// </summary>
    public static OtherPlayerPanelController Instance { get; private set; }

    void Awake()
    {
        // With several panels in a scene, Instance ends up as whichever one ran Awake last.
        Instance = this;
        
        // Register in static position dictionary
        int positionKey = (int)panelPosition;
        // A second panel with the same position overwrites the first one's entry.
        instancesByPosition[positionKey] = this;
    }
    
    void OnDestroy()
    {
        // Unregister from static dictionary
        int positionKey = (int)panelPosition;
        // The entry is removed only while it still points to this panel, so destroying a replaced
        // panel cannot unregister its successor.
        if (instancesByPosition.TryGetValue(positionKey, out var registered) && registered == this)
        {
            instancesByPosition.Remove(positionKey);
        }
        
        // Clear singleton ref if this is the current
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    /// <summary>
    /// Get OtherPlayerPanelController by PanelPosition enum value
    /// Returns null if not found
    /// </summary>
    public static OtherPlayerPanelController GetByPosition(int position)
    {
        instancesByPosition.TryGetValue(position, out OtherPlayerPanelController controller);
        return controller;
    }

    [Header("面板位置（相对于自己）")]
    public PanelPosition panelPosition;

    [Header("绑定的 CombatUnit")]
    public CombatUnit boundCombatUnit;

    [Header("英雄生成位置")]
    public Transform heroSpawnParent;

    [Header("HP 血条")]
    public Slider hpSlider;
    public Text hpValueText;

    [Header("PP 蓝条")]
    public Slider ppSlider;
    public Text ppValueText;

    [Header("DP 护盾")]
    public Transform dpGrid;
    public GameObject dpPrefab;
    public Text dpValueText;
    public DynamicLayoutSpacing dpSpacing;

    [Header("手牌区域")]
    public Transform handGrid;
    public GameObject cardBackPrefab;
    public Text handCountText;

    [Header("陷阱列表")]
    public Transform trapGrid;
    public GameObject trapPrefab;
    public Text trapCountText;

    [Header("战斗属性")]
    public Text atkText;
    public Text defText;
    public Text apText;
    public Text mdefText;

    [Header("Buff 区域")]
    public Transform buffContainer;

    [Header("目标指示灯")]
    public Image targetIndicator;

    void Start()
    {
        if (boundCombatUnit != null)
        {
            // The cache is primed before ForceUpdateUI so the first Update does not redraw the
            // same values again. _lastShadowDP and _lastHandCount stay at -1, so the first Update
            // still rebuilds the shield row and the card backs unless the unit reports -1 for
            // them.
            _lastDP = boundCombatUnit.currentDP;
            _lastHP = boundCombatUnit.currentHP;
            _lastPP = boundCombatUnit.currentPP;
            _lastAtk = boundCombatUnit.currentAtk;
            _lastDef = boundCombatUnit.currentDef;
            _lastAp = boundCombatUnit.currentAp;
            _lastMDef = boundCombatUnit.currentMDef;
            ForceUpdateUI();
        }
    }

    void Update()
    {
        if (boundCombatUnit == null)
        {
            return;
        }

        // HP Check
        if (boundCombatUnit.currentHP != _lastHP)
        {
            _lastHP = boundCombatUnit.currentHP;
            UpdateHPBar();
        }

        // PP Check
        if (boundCombatUnit.currentPP != _lastPP)
        {
            _lastPP = boundCombatUnit.currentPP;
            UpdatePPBar();
        }

        // Hand count Check
        if (boundCombatUnit.currentHandCount != _lastHandCount)
        {
            _lastHandCount = boundCombatUnit.currentHandCount;
            UpdateHandCardCount(_lastHandCount);
        }

        // DP/Shadow Check
        if (boundCombatUnit.currentDP != _lastDP || boundCombatUnit.currentShadowShield != _lastShadowDP)
        {
            // Base shields and shadow shields share one icon row, so a change to either one
            // rebuilds the whole row.
            _lastDP = boundCombatUnit.currentDP;
            _lastShadowDP = boundCombatUnit.currentShadowShield;
            UpdateDPBar();
        }

        // Stats Check
        if (boundCombatUnit.currentAtk != _lastAtk || boundCombatUnit.currentDef != _lastDef || 
            boundCombatUnit.currentAp != _lastAp || boundCombatUnit.currentMDef != _lastMDef)
        {
            _lastAtk = boundCombatUnit.currentAtk;
            _lastDef = boundCombatUnit.currentDef;
            _lastAp = boundCombatUnit.currentAp;
            _lastMDef = boundCombatUnit.currentMDef;
            UpdateCombatStats();
        }
    }

    public void BindCombatUnit(CombatUnit unit)
    {
        boundCombatUnit = unit;
        // Passing null detaches the panel. The UI keeps its last drawn values, because Update
        // returns early while no unit is bound.
        if (unit == null) return;

        // Update all UI at once
        UpdateHPBar();
        UpdatePPBar();
        UpdateDPBar();
        UpdateCombatStats();

        // Initialize cache
        _lastHP = unit.currentHP;
        _lastPP = unit.currentPP;
        _lastDP = unit.currentDP;
        _lastShadowDP = unit.currentShadowShield;
        _lastAtk = unit.currentAtk;
        _lastDef = unit.currentDef;
        _lastAp = unit.currentAp;
        _lastMDef = unit.currentMDef;
        _lastHandCount = unit.currentHandCount;
        
        // Hand count
        UpdateHandCardCount(_lastHandCount);
    }

    /// <summary>
    /// Forced update of all UI
    /// </summary>
    public void ForceUpdateUI()
    {
        if (boundCombatUnit == null) return;
        
        UpdateHPBar();
        UpdatePPBar();
        UpdateDPBar();
        // This counts handGrid's children rather than reading the unit, so it reports the card
        // backs already built by UpdateHandCardCount.
        UpdateHandCount();
        UpdateCombatStats();
    }

    private void UpdateHPBar()
    {
        if (hpSlider != null && boundCombatUnit != null)
        {
            // maxValue is kept at 1 or more, so a unit with 0 max HP still gives the slider a
            // valid range. Negative current HP shows as an empty bar, while the text shows the raw
            // number.
            hpSlider.maxValue = Mathf.Max(1, boundCombatUnit.maxHP);
            hpSlider.value = Mathf.Max(0, boundCombatUnit.currentHP);
        }
        if (hpValueText != null && boundCombatUnit != null)
        {
            hpValueText.text = boundCombatUnit.currentHP.ToString();
        }
    }

    private void UpdatePPBar()
    {
        if (ppSlider != null && boundCombatUnit != null)
        {
            ppSlider.maxValue = Mathf.Max(1, boundCombatUnit.maxPP);
            // Unlike HP, current PP is not clamped at 0 here. The Slider itself limits the value
            // to its min and max.
            ppSlider.value = boundCombatUnit.currentPP;
        }
        if (ppValueText != null && boundCombatUnit != null)
        {
            ppValueText.text = boundCombatUnit.currentPP.ToString();
        }
    }

    private void UpdateDPBar()
    {
        // Reads boundCombatUnit without a null check, so callers must have a unit bound; Update,
        // BindCombatUnit and ForceUpdateUI all ensure this.
        if (dpGrid == null || dpPrefab == null) return;

        // Calculate total shield count (baseDP + shadowShield)
        int totalShieldCount = boundCombatUnit.currentDP + boundCombatUnit.currentShadowShield;

        // Sync Icon allocation count
        SyncGridCount(dpGrid, dpPrefab, totalShieldCount, dpObjects);

        // Dyeing (The latter several Shadow Shields are purple)
        SetShadowShieldColors(dpGrid, boundCombatUnit.currentShadowShield);

        if (dpValueText != null)
        {
            dpValueText.text = totalShieldCount.ToString();
        }
    }
    
    /// <summary>
    /// Dye the shadow shield icon purple
    /// </summary>
    private void SetShadowShieldColors(Transform grid, int shadowCount)
    {
        if (grid == null) return;
        
        // dpObjects has just been resized to the total by SyncGridCount, so index i matches the
        // i-th spawned icon.
        int totalCount = dpObjects.Count;
        if (shadowCount < 0) shadowCount = 0;
        // Clamping keeps the shadow range inside the row. A shadow count above the total colors
        // every icon, and a negative one colors none.
        if (shadowCount > totalCount) shadowCount = totalCount;

        // Use the shield color assigned to the player
        Color normalColor = boundCombatUnit != null ? boundCombatUnit.shieldColor : Color.white;

        for (int i = 0; i < totalCount; i++)
        {
            Transform dpTransform = dpObjects[i].transform;
            
            // Prefer the Image on the root node, otherwise look in the child nodes
            Image img = dpTransform.GetComponent<Image>() ?? dpTransform.GetComponentInChildren<Image>(); 
            
            if (img != null)
            {
                // Shadow shields take the last slots. With 5 icons and 2 shadows, indices 3 and 4
                // turn purple and indices 0 to 2 get the unit's shield color.
                bool isShadowShield = i >= (totalCount - shadowCount);
                img.color = isShadowShield ? new Color(0.78f, 0f, 1f) : normalColor;
            }
            else
            {
                Debug.LogWarning("[SetShadowShieldColors] 护盾图标 " + dpTransform.name + " 上没有 Image 组件");
            }
        }
    }

    public void UpdateHandCount()
    {
        if (handCountText != null)
        {
            // Hand card count
            handCountText.text = (handGrid != null ? handGrid.childCount : 0).ToString();
        }
    }

    /// <summary>
    /// This overload only relabels from the grid's child count. The int overload below also creates
    /// or removes trap icons.
    /// </summary>
    public void UpdateTrapCount()
    {
        if (trapGrid != null && trapCountText != null)
        {
            trapCountText.text = trapGrid.childCount.ToString();
        }
    }

    public void UpdateTrapCount(int count)
    {
        if (trapGrid == null || trapPrefab == null) return;

        // SyncGridCount resizes the trap icons to count, and the label then shows count itself.
        SyncGridCount(trapGrid, trapPrefab, count, trapObjects);
        if (trapCountText != null)
        {
            trapCountText.text = count.ToString();
        }
    }

    private void UpdateCombatStats()
    {
        if (atkText != null)
        {
            atkText.text = $"攻击力: {boundCombatUnit.currentAtk}";
        }
        if (defText != null)
        {
            defText.text = $"防御力: {boundCombatUnit.currentDef}";
        }
        if (apText != null)
        {
            apText.text = $"法  强: {boundCombatUnit.currentAp}";
        }
        if (mdefText != null)
        {
            mdefText.text = $"魔  抗: {boundCombatUnit.currentMDef}";
        }
    }

    private void UpdateBuffs()
    {
    }

    public GameObject AddBuffToPanel(GameObject prefab)
    {
        if (buffContainer == null || prefab == null) return null;

        // The buff is tracked in buffObjects so ClearAllBuffs and ClearAll can destroy it later.
        // The caller gets the instance back to fill in.
        GameObject buffObj = Instantiate(prefab, buffContainer);
        buffObjects.Add(buffObj);
        return buffObj;
    }

    public void RemoveBuff(GameObject buffObj)
    {
        if (buffObj != null)
        {
            // An object that is not in the list is still destroyed; List.Remove just returns false
            // for it.
            buffObjects.Remove(buffObj);
            Destroy(buffObj);
        }
    }

    public void ClearAllBuffs()
    {
        foreach (GameObject obj in buffObjects)
        {
            // Entries already destroyed elsewhere compare equal to null in Unity and are skipped,
            // but Clear still drops them from the list.
            if (obj != null)
                Destroy(obj);
        }
        buffObjects.Clear();
    }

    /// <summary>
    /// Role Tips
    /// </summary>
    public void ShowRoleTooltip()
    {
        // Without a unit or its data there is nothing to show, so no tooltip instance is created.
        if (boundCombatUnit == null || boundCombatUnit.data == null)
        {
            return;
        }
        
        // Ensure CharacterTooltipController exists (lazy initialization)
        CharacterTooltipController.EnsureInstance();
        
        if (CharacterTooltipController.Instance != null)
        {
            // Call CharacterTooltipController directly to display the embedded panel
            CharacterTooltipController.Instance.ShowCharacterPanel(boundCombatUnit.data);
        }
    }

    /// <summary>
    /// Triggered when this panel is clicked (e.g. selecting a skill or card target)
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // skill mode flow
        if (SkillManager.Instance != null && SkillManager.Instance.isSkillMode)
        {
            // Skill targeting takes precedence over card targeting, and in both flows only seats
            // above 0 count as targets.
            if (boundCombatUnit != null && boundCombatUnit.seatId > 0)
            {
                SkillManager.Instance.SelectTarget(boundCombatUnit.seatId);
            }
        }
        // card target selection flow
        else if (HandManager.Instance != null && HandManager.Instance.SelectedCount > 0)
        {
            if (boundCombatUnit != null && boundCombatUnit.seatId > 0)
            {
                // Check it's local player's turn (targeting phase)
                if (TurnManager.Instance != null && 
                    TurnManager.Instance.currentPhase.Value == TurnPhase.Play &&
                    IsLocalPlayerTurn())
                {
                    HandManager.Instance.SelectCardTarget(boundCombatUnit.seatId);
                }
            }
        }

        // Reached on every click, so the tooltip also opens after a target selection.
        ShowRoleTooltip();
    }
    
    private bool IsLocalPlayerTurn()
    {
        // It is the local player's turn when the synced active seat equals the local
        // NetworkPlayer's seat. If either singleton is missing, this counts as not the local
        // player's turn.
        if (TurnManager.Instance == null || NetworkPlayer.LocalInstance == null)
            return false;
        
        int activeSeatId = TurnManager.Instance.activePlayerSeatId.Value;
        int localSeatId = NetworkPlayer.LocalInstance.networkSeatId.Value;
        return activeSeatId == localSeatId;
    }

    /// <summary>
    /// Handle the target indicator status change (called by CardTargetSelectionManager / SkillManager)
    /// </summary>
    public void SetTargetHighlight(bool isSelectable, bool isSelected)
    {
        Debug.Log($"[OtherPlayerPanel] SetTargetHighlight: pos={panelPosition}, selectable={isSelectable}, selected={isSelected}, boundNull={boundCombatUnit == null}");
        // Outer highlight indicator (state management only)
        if (targetIndicator != null)
        {
            // Selected wins over selectable: orange at 0.8 alpha marks the chosen target, cyan at
            // 0.5 marks a possible target, and the indicator is hidden otherwise.
            if (isSelected)
            {
                targetIndicator.gameObject.SetActive(true);
                targetIndicator.color = new Color(1f, 0.5f, 0f, 0.8f); // orange
            }
            else if (isSelectable)
            {
                targetIndicator.gameObject.SetActive(true);
                targetIndicator.color = new Color(0f, 1f, 1f, 0.5f); // cyan
            }
            else
            {
                targetIndicator.gameObject.SetActive(false);
            }
        }

        // Inner borders and breathing effects (get CharacterUnitInteraction component)
        CharacterUnitInteraction interaction = null;
        
        // Try to get CharacterUnitInteraction from boundCombatUnit
        if (boundCombatUnit != null)
        {
            interaction = boundCombatUnit.GetComponent<CharacterUnitInteraction>();
        }
        
        // If not found, try to get from current GameObject's child components
        if (interaction == null)
        {
            // Falls back to a CharacterUnitInteraction under this panel when there is no unit or
            // the unit has none. When neither has one, only the outer indicator changes.
            interaction = GetComponentInChildren<CharacterUnitInteraction>();
        }
        
        if (interaction != null)
        {
            interaction.SetTargetHighlight(isSelectable, isSelected);
        }
    }

    /// <summary>
    /// Sync grid count (create or destroy objects on demand)
    /// </summary>
    private void SyncGridCount(Transform grid, GameObject prefab, int targetCount, List<GameObject> objectList)
    {
        if (grid == null || prefab == null) return;

        // Example: 3 existing objects and a target of 5 add 2 new copies, while 5 existing and a
        // target of 2 remove indices 4, 3 and 2 from the end. A negative target removes every
        // object.
        int currentCount = objectList.Count;
        if (currentCount < targetCount)
        {
            for (int i = 0; i < targetCount - currentCount; i++)
            {
                GameObject obj = Instantiate(prefab, grid);
                objectList.Add(obj);
            }
        }
        else if (currentCount > targetCount)
        {
            for (int i = currentCount - 1; i >= targetCount; i--)
            {
                // Entries destroyed elsewhere read as null. They are still removed from the list,
                // without a second Destroy.
                if (objectList[i] != null)
                {
                    Destroy(objectList[i]);
                }
                objectList.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Quickly clear all UI (in circular queue mode, quickly update UI when switching to use this)
    /// </summary>
    public void ClearAll()
    {
        // Clear DP bar
        foreach (var obj in dpObjects)
            if (obj != null) Destroy(obj);
        // Only objects this panel spawned are destroyed. The cached _last values and
        // boundCombatUnit are left as they are.
        dpObjects.Clear();

        // Clear Hand cards
        foreach (var obj in handObjects)
            if (obj != null) Destroy(obj);
        handObjects.Clear();

        // Clear Traps
        foreach (var obj in trapObjects)
            if (obj != null) Destroy(obj);
        trapObjects.Clear();

        // Clear Buffs
        ClearAllBuffs();
    }

    public void UpdateHandCardCount(int count)
    {
        if (handGrid == null || cardBackPrefab == null) return;

        // The hand is rebuilt from scratch on every call rather than resized, so each change
        // destroys and recreates all card backs. A count of 0 or below leaves no card backs.
        foreach (var obj in handObjects)
            if (obj != null) Destroy(obj);
        handObjects.Clear();

        for (int i = 0; i < count; i++)
        {
            GameObject obj = Instantiate(cardBackPrefab, handGrid);
            handObjects.Add(obj);
        }

        if (handCountText != null)
        {
            handCountText.text = count.ToString();
        }
    }
}
