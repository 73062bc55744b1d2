/*
 * Holds per-seat character data in four keyed stores: integer stacks, integer resources, use
 * counts per skill index, and a set of string flags. Every getter returns 0 for a key never
 * written, so callers need no existence check.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterState
{
    public int SeatId;
    public string CurrentForm = "";
    private Dictionary<string, int> stacks = new();
    private Dictionary<string, int> resources = new();
    private Dictionary<int, int> skillUseCounts = new();
    private HashSet<string> flags = new();

    public CharacterState(int seatId) { SeatId = seatId; }

    public int GetStack(string key) => stacks.TryGetValue(key, out var v) ? v : 0;
    public void SetStack(string key, int value) => stacks[key] = value;
    public void AddStack(string key, int amount = 1)
    {
        if (!stacks.ContainsKey(key)) stacks[key] = 0;
        stacks[key] += amount;
    }
    public void RemoveStack(string key, int amount = 1)
    {
        if (!stacks.ContainsKey(key)) return;
        // Stacks never drop below zero: with 2 stacks, removing 5 leaves 0. A missing key stays
        // missing rather than becoming 0.
        stacks[key] = Mathf.Max(0, stacks[key] - amount);
    }

    public int GetResource(string key) => resources.TryGetValue(key, out var v) ? v : 0;
    public void SetResource(string key, int value) => resources[key] = value;
    /// <summary>
    /// Unlike stacks, resources have no lower bound, so a negative amount can take them below zero.
    /// </summary>
    public void AddResource(string key, int amount)
    {
        if (!resources.ContainsKey(key)) resources[key] = 0;
        resources[key] += amount;
    }

    public int GetSkillUseCount(int skillIndex) => skillUseCounts.TryGetValue(skillIndex, out var v) ? v : 0;
    public void IncrementSkillUseCount(int skillIndex)
    {
        if (!skillUseCounts.ContainsKey(skillIndex)) skillUseCounts[skillIndex] = 0;
        skillUseCounts[skillIndex]++;
    }
    public void ResetSkillUseCount(int skillIndex) => skillUseCounts[skillIndex] = 0;

    public bool HasFlag(string flag) => flags.Contains(flag);
    /// <summary>
    /// Setting an existing flag or removing an absent one changes nothing.
    /// </summary>
    public void SetFlag(string flag) => flags.Add(flag);
    public void RemoveFlag(string flag) => flags.Remove(flag);
}
