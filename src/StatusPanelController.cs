/*
 * Drives a combat status panel that shows HP, PP and DP as rows of point icons, with value text,
 * stat labels and buff icons. Update polls the bound CombatUnit each frame and compares it with
 * cached values, calling UpdateValues only when something changed. BindCombatUnit seeds that
 * cache, so the unit's current values are treated as already shown. InitializeFromHero sizes the
 * HP and PP cells through UpdateLayout before filling values and stats. Icon counts are kept equal
 * to current values by adding or destroying children. Cell widths come from the maximums.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatusPanelController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened panel. OnDestroy clears it only if it still
    /// points here, so destroying an older panel leaves a newer one registered.
    /// </summary>
    public static StatusPanelController Instance;

    [Header("1. Grid 容器 (请确保 RectTransform 宽度已固定)")]
    public Transform hpGrid;       // 血量容器
    public Transform ppGrid;       // 气力容器
    public Transform dpGrid;       // 护盾容器

    [Header("2. 格子预制体 (使用你自己的颜色)")]
    public GameObject hpPointPrefab;
    public GameObject ppPointPrefab;
    public GameObject dpPointPrefab;

    [Header("3. 布局设置")]
    public float spacing = 2f;        // 格子间距
    /// <summary>
    /// Caps the computed cell width so a small maximum (say 3 HP) does not stretch each cell across
    /// the row.
    /// </summary>
    public float maxCellWidth = 40f;  // 单个格子的最大宽度限制
    /// <summary>
    /// DP cells use this fixed square size whatever the count.
    /// </summary>
    public float shieldCellSize = 15f; // 护盾图标固定大小

    [Header("4. 数值显示")]
    public Text hpValueText;      // 显示格式 "50/100"
    public Text ppValueText;      // 显示格式 "5"
    public Text dpValueText;      // 显示数值 "10"
private void Awake()
        {
        Instance = this;
        }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    [Header("5. 属性显示")]
    public Text atkText;          // 攻击力
    public Text defText;          // 防御力
    public Text apText;           // 法术强度
    public Text mdefText;         // 魔抗

    [Header("5. Buff 容器")]
    public Transform buffContainer; // Buff图标容器

    [Header("6. 绑定的 CombatUnit")]
    public CombatUnit boundCombatUnit; // 绑定的 CombatUnit，用于自动读取属性

    /// <summary>
    /// The caches start at -1, so the first poll of a unit that was never seeded refreshes unless
    /// the unit's own values are also -1.
    /// </summary>
    private int _lastHP = -1;
    private int _lastMaxHP = -1;
    private int _lastPP = -1;
    private int _lastMaxPP = -1;
    private int _lastDP = -1;
    private int _lastShadowDP = -1;

    private void Update()
    {
        if (boundCombatUnit == null) return;

        bool needsRefresh = false;

        if (boundCombatUnit.currentHP != _lastHP || boundCombatUnit.maxHP != _lastMaxHP)
        {
            _lastHP = boundCombatUnit.currentHP;
            _lastMaxHP = boundCombatUnit.maxHP;
            needsRefresh = true;
        }
        
        if (boundCombatUnit.currentPP != _lastPP || boundCombatUnit.maxPP != _lastMaxPP)
        {
            _lastPP = boundCombatUnit.currentPP;
            _lastMaxPP = boundCombatUnit.maxPP;
            needsRefresh = true;
        }
        
        // DP and shadow shield are checked together because both are drawn in the single DP grid.
        if (boundCombatUnit.currentDP != _lastDP || boundCombatUnit.currentShadowShield != _lastShadowDP)
        {
            _lastDP = boundCombatUnit.currentDP;
            _lastShadowDP = boundCombatUnit.currentShadowShield;
            needsRefresh = true;
        }

        if (needsRefresh)
        {
            // The comparison and the redraw both read live unit values, so one refresh covers
            // every change made this frame.
            UpdateValues(boundCombatUnit.currentHP, boundCombatUnit.maxHP,
                         boundCombatUnit.currentPP, boundCombatUnit.maxPP,
                         boundCombatUnit.currentDP, boundCombatUnit.currentShadowShield);
        }
    }

    // ==========================================
    //              核心刷新逻辑
    // ==========================================

    /// <summary>
    /// 绑定 CombatUnit（用于自动刷新）
    /// </summary>
    public void BindCombatUnit(CombatUnit unit)
    {
        boundCombatUnit = unit;
        // Passing null unbinds the panel and leaves the caches as they were.
        if (unit == null) return;

        // The back-reference is set even when the unit has no data; in that case the caches are
        // not seeded and the next Update may redraw.
        unit.myStatusPanel = this;
        if (unit.data == null) return;

        // After seeding, Update redraws only once any value moves away from what it was at bind
        // time.
        _lastHP = unit.currentHP;
        _lastMaxHP = unit.maxHP;
        _lastPP = unit.currentPP;
        _lastMaxPP = unit.maxPP;
        _lastDP = unit.currentDP;
        _lastShadowDP = unit.currentShadowShield;
    }

    /// <summary>
    /// 初始化：用于读取 CharacterData/Monster Data 初始值
    /// </summary>
    public void InitializeFromHero(CharacterData heroData, int actualMaxHP = -1, int initialShield = 0)
    {
        // With no data the panel is left untouched.
        if (heroData == null) return;
        
        // 使用实际战斗中的 maxHP（如果传入了则覆盖）
        int maxHP = actualMaxHP > 0 ? actualMaxHP : heroData.maxHP;
        
        // 获取战斗中的 PP（优先使用 CombatUnit 的值）
        int maxPP = boundCombatUnit != null ? boundCombatUnit.maxPP : heroData.maxPP;
        // Without a bound unit, current PP starts at the literal 8 and max PP comes from heroData.
        // HP is drawn full, and the shadow shield starts at 0.
        int currentPP = boundCombatUnit != null ? boundCombatUnit.currentPP : 8;

        // 1. 先更新布局（计算格子大小）
        UpdateLayout(maxHP, maxPP);
        
        // 2. 再更新数值（此时格子已经是正确大小了）
        UpdateValues(maxHP, maxHP, currentPP, maxPP, initialShield, 0);
        
        // 3. 更新攻防魔抗
        UpdateCombatStats(heroData.baseAtk, heroData.baseAp, heroData.baseDef, heroData.baseMDef);
    }
    /// <summary>
    /// The forced rebuild of the panel's own RectTransform applies the new cell sizes now rather
    /// than at the next layout pass.
    /// </summary>
    public void UpdateLayout(int maxHP, int maxPP)
    {
        CalculateAndSetCellSize(hpGrid, maxHP);
        CalculateAndSetCellSize(ppGrid, maxPP);
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    /// <summary>
    /// 更新日常数值。
    /// 注意：DP 和 阴盾现在合并显示在 DP 格子中。
    /// </summary>
    public void UpdateValues(int curHP, int maxHP, int curPP, int maxPP, int curDP, int curShadowDP = 0)
    {
        // 1. 刷新 HP 格子 (不受合并影响，正常处理)
        SyncGridCount(hpGrid, hpPointPrefab, curHP);
        // The count follows the current value and the width follows the maximum. For example, 30
        // of 50 HP shows 30 cells, each sized as if 50 fit in the row.
        CalculateAndSetCellSize(hpGrid, maxHP); // 实时更新，确保大小一致

        // 2. 刷新 PP 格子 (不受合并影响，正常处理)
        SyncGridCount(ppGrid, ppPointPrefab, curPP);
        CalculateAndSetCellSize(ppGrid, maxPP); // 实时更新

        // 3. 刷新 DP 格子 (合并显示：DP + 阴盾)
        // 计算总DP：currentDP 已经是实际 DP（不会超过 maxDP），阴盾单独计算
        int totalDP = curDP + curShadowDP;
        // Normal DP and shadow shield share one grid; for example, 3 DP plus 2 shadow gives 5
        // icons.
        SyncGridCount(dpGrid, dpPointPrefab, totalDP);
        // 使用固定大小，防止阴盾超出导致格子变小
        SetShieldCellSize(dpGrid);

        // 设置护盾图标颜色：阴盾格子显示紫色，DP格子保持原色
        SetShadowShieldColors(dpGrid, curShadowDP);

        Debug.Log($"[StatusPanel] UpdateValues: curHP={curHP}, maxHP={maxHP}, hpValueText={hpValueText != null}");
        
        // 4. 更新文本：只显示 DP (合并后的总量)
        if (hpValueText != null)
        {
            // Only the current value is written, not a "cur/max" pair.
            hpValueText.text = $"{curHP}";
        }
        
        if (ppValueText != null)
        {
            ppValueText.text = $"{curPP}";
        }
        
        if (dpValueText != null)
        {
            // The text shows the combined total, matching the icon count.
            dpValueText.text = totalDP.ToString();
        }
    }

    /// <summary>
    /// 更新攻防魔抗显示
    /// </summary>
    public void UpdateCombatStats(int atk, int ap, int def, int mdef)
    {
        if (atkText != null)
        {
            atkText.text = $"攻击力: {atk}";
        }
        if (apText != null)
        {
            apText.text = $"法  强: {ap}";
        }
        if (defText != null)
        {
            defText.text = $"防御力: {def}";
        }
        if (mdefText != null)
        {
            mdefText.text = $"魔  抗: {mdef}";
        }
    }

    /// <summary>
    /// 添加 Buff 图标到面板
    /// </summary>
    public GameObject AddBuffToPanel(GameObject prefab)
    {
        // Returns null when there is no container or prefab; the caller owns the returned
        // instance.
        if (buffContainer == null || prefab == null) return null;
        return Instantiate(prefab, buffContainer);
    }

    // ==========================================
    //              内部算法
    // ==========================================

    private void CalculateAndSetCellSize(Transform grid, int maxCount)
    {
        // A zero maximum is skipped, which avoids a division by zero in the width calculation.
        if (grid == null || maxCount == 0) return;
        GridLayoutGroup layout = grid.GetComponent<GridLayoutGroup>();
        RectTransform containerRect = grid.GetComponent<RectTransform>();
        if (layout == null || containerRect == null) return;

        // 容器总宽度
        float totalWidth = containerRect.rect.width;
        
        // 减去 Padding (左右边距)
        float padding = layout.padding.left + layout.padding.right;
        
        // 减去 Spacing 总和
        // 间距总数 = 数量 - 1
        float totalSpacing = spacing * Mathf.Max(0, maxCount - 1);
        
        // 可用宽度 = 总宽 - 边距 - 间距
        float availableWidth = totalWidth - totalSpacing - padding;
        
        // 目标宽度 = 可用宽度 / 数量
        float newCellWidth = availableWidth / maxCount;
        
        // 限制最大宽度 (Min逻辑：取计算宽度和最大限制宽度中较小的那个)
        newCellWidth = Mathf.Min(newCellWidth, maxCellWidth);
        
        Debug.Log($"[StatusPanel] CalculateAndSetCellSize: grid={grid.name}, maxCount={maxCount}, totalWidth={totalWidth}, availableWidth={availableWidth}, newCellWidth={newCellWidth}");

        // The spacing written here is the same value the width math used. For example, width 200,
        // padding 10+10, spacing 2 and 10 cells give 200-18-20=162, so each cell is 16.2, which is
        // under the cap.
        layout.spacing = new Vector2(spacing, layout.spacing.y);
        // Only the width changes; the cell height set on the layout is kept.
        layout.cellSize = new Vector2(newCellWidth, layout.cellSize.y);
    }

    private void SetShieldCellSize(Transform grid)
    {
        if (grid == null) return;
        GridLayoutGroup layout = grid.GetComponent<GridLayoutGroup>();
        if (layout == null) return;

        layout.spacing = new Vector2(spacing, layout.spacing.y);
        // Both sides use shieldCellSize, so cells stay square however many there are.
        layout.cellSize = new Vector2(shieldCellSize, shieldCellSize);
    }

    private void SyncGridCount(Transform grid, GameObject prefab, int targetCount)
    {
        if (grid == null || prefab == null) return;
        // A negative target is clamped to zero, which empties the grid.
        if (targetCount < 0) targetCount = 0;

        int currentCount = grid.childCount;

        // 1. 补足缺失的格子
        if (currentCount < targetCount)
        {
            int needed = targetCount - currentCount;
            for (int i = 0; i < needed; i++)
            {
                // New icons are appended after the existing children.
                Instantiate(prefab, grid);
            }
        }
        // 2. 销毁多余的格子
        else if (currentCount > targetCount)
        {
            // 从后往前销毁
            for (int i = currentCount - 1; i >= targetCount; i--)
            {
                // Walking from the end keeps the indexes of the remaining children valid, and the
                // newest icons are removed first.
                Transform child = grid.GetChild(i);
                // Destroy is deferred to the end of the frame, so detaching first drops the child
                // from childCount right away. Without it, SetShadowShieldColors, run in the same
                // call, would still walk the dying icons.
                child.SetParent(null, false);
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// 设置DP格子中阴盾格子的颜色（紫色）
    /// </summary>
    private void SetShadowShieldColors(Transform grid, int shadowCount)
    {
        if (grid == null) return;

        int totalCount = grid.childCount;
        if (shadowCount < 0) shadowCount = 0;
        // The shadow count is clamped into 0..childCount so the split below stays in range.
        if (shadowCount > totalCount) shadowCount = totalCount;

        // 从后往前设置颜色：总数量 - 阴盾数量 = 普通DP格子数量
        // 前 (totalCount - shadowCount) 个格子保持原色
        // 后 shadowCount 个格子设为紫色

        // 获取角色的护盾颜色（如果绑定了CombatUnit）
        Color normalShieldColor = boundCombatUnit != null ? boundCombatUnit.shieldColor : Color.white;

        // Every child is recoloured on each call, so icons reused from a previous state get the
        // correct colour again.
        for (int i = 0; i < totalCount; i++)
        {
            Transform childTransform = grid.GetChild(i);
            
            // 获取Image组件：直接获取或从子物体获取
            Image img = childTransform.GetComponent<Image>();
            // Falls back to an Image on a descendant when the icon root has none.
            if (img == null)
            {
                // 尝试从子物体中获取Image组件
                img = childTransform.GetComponentInChildren<Image>();
            }
            
            if (img != null)
            {
                // The last shadowCount children are shadow icons. For example, with 5 icons and 2
                // shadow, indices 3 and 4 are shadow, and 0–2 use the unit's shield colour, or
                // white when no unit is bound.
                if (i >= totalCount - shadowCount)
                {
                    // 这是一个阴盾格子 → 设为紫色
                    img.color = new Color(0.78f, 0f, 1f);
                }
                else
                {
                    // 这是普通DP格子 → 使用角色的护盾颜色
                    img.color = normalShieldColor;
                }
            }
            else
            {
                // An icon without any Image is left uncoloured and only logged.
                Debug.LogWarning($"[SetShadowShieldColors] 护盾图标 {childTransform.name} 上没有 Image 组件");
            }
        }
    }
}
