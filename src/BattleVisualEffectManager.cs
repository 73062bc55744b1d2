/*
 * Swaps a background Image sprite and spawns effect prefabs by string key, and exposes the most
 * recently awakened component as a static Instance. Awake builds two lookups from the inspector
 * entries and remembers the starting sprite. Show applies whatever the key maps to. Hide undoes it
 * by restoring that starting sprite and destroying the matching children.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// 战斗中特效背景管理器。
/// 一个方法控制背景图替换 + 特效生成。
/// </summary>
public class BattleVisualEffectManager : MonoBehaviour
{
    [Header("背景图")]
    public Image backgroundImage;

    [Header("特效资源")]
    public VisualEffectEntry[] effects;

    /// <summary>
    /// Filled once in Awake. If a key is listed twice, the later entry's prefab and sprite win, and
    /// entries with an empty key are skipped.
    /// </summary>
    private Dictionary<string, GameObject> effectMap = new Dictionary<string, GameObject>();
    private Dictionary<string, Sprite> spriteMap = new Dictionary<string, Sprite>();
    private Sprite defaultBackgroundSprite;

    public static BattleVisualEffectManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
        if (backgroundImage != null)
            defaultBackgroundSprite = backgroundImage.sprite;
        if (effects != null)
        {
            foreach (var e in effects)
            {
                if (!string.IsNullOrEmpty(e.key))
                {
                    if (e.prefab != null) effectMap[e.key] = e.prefab;
                    if (e.sprite != null) spriteMap[e.key] = e.sprite;
                }
            }
        }
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>显示效果：替换背景图 + 在子节点下生成特效。</summary>
    public void Show(string key)
    {
        if (spriteMap.TryGetValue(key, out Sprite sprite))
        {
            if (backgroundImage != null)
                backgroundImage.sprite = sprite;
        }
        if (effectMap.TryGetValue(key, out GameObject prefab))
        {
            // Each call adds another child, so repeated Show calls with one key stack instances.
            // Hide finds them by this VFX_ name and removes all of them at once.
            var inst = Instantiate(prefab, transform);
            inst.name = "VFX_" + key;
        }
    }

    /// <summary>清除效果：恢复背景图 + 销毁特效。</summary>
    public void Hide(string key)
    {
        if (spriteMap.ContainsKey(key) && backgroundImage != null)
            backgroundImage.sprite = defaultBackgroundSprite;

        foreach (Transform child in transform)
            if (child.name == "VFX_" + key) Destroy(child.gameObject);
    }
}

[System.Serializable]
public class VisualEffectEntry
{
    public string key;
    public Sprite sprite;
    public GameObject prefab;
}
