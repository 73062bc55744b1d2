/*
 * Keeps per-seat combat totals for the match in one static dictionary keyed by seat id. Card
 * effects feed it through the Record methods, and GetStats reads a seat back. Entries are created
 * on first use and stay until Clear empties the table.
 */
using System.Collections.Generic;

public static class CombatRecord
{
    public class PlayerStats
    {
        public int physicalDamage;    // 物理伤害
        public int magicDamage;       // 法术伤害
        public int realDamage;        // 真实伤害
        public int totalDamageTaken;  // 承受伤害
        public int totalHealing;
        public int totalShieldAbsorbed; // 护盾吸收

        /// <summary>
        /// Example: 10 physical, 5 magic and 2 real damage give a total of 17.
        /// </summary>
        public int totalDamage => physicalDamage + magicDamage + realDamage;
    }

    private static Dictionary<int, PlayerStats> stats = new Dictionary<int, PlayerStats>();

    /// <summary>
    /// Inserts a zeroed record for an unseen seat, so callers never receive null.
    /// </summary>
    private static PlayerStats GetOrCreate(int seatId)
    {
        if (!stats.TryGetValue(seatId, out var s))
        {
            s = new PlayerStats();
            stats[seatId] = s;
        }
        return s;
    }

    /// <summary>
    /// 记录伤害（按伤害类型分类统计）。
    /// </summary>
    public static void RecordDamage(int casterSeatId, int amount, DamageType type)
    {
        // Zero or negative amounts return before the lookup, so they neither change totals nor
        // create an entry.
        if (amount <= 0) return;
        var s = GetOrCreate(casterSeatId);
        // A damage type other than these three matches no case and adds nothing, although the
        // seat's entry has already been created.
        switch (type)
        {
            case DamageType.Physical:
                s.physicalDamage += amount;
                break;
            case DamageType.Magic:
                s.magicDamage += amount;
                break;
            case DamageType.Real:
                s.realDamage += amount;
                break;
        }
    }

    /// <summary>记录承受的伤害</summary>
    public static void RecordDamageTaken(int targetSeatId, int amount)
    {
        if (amount <= 0) return;
        var s = GetOrCreate(targetSeatId);
        s.totalDamageTaken += amount;
    }

    public static void RecordHealing(int casterSeatId, int amount)
    {
        if (amount <= 0) return;
        var s = GetOrCreate(casterSeatId);
        s.totalHealing += amount;
    }

    /// <summary>
    /// 记录护盾吸收量。
    /// </summary>
    public static void RecordShieldAbsorbed(int casterSeatId, int amount)
    {
        if (amount <= 0) return;
        var s = GetOrCreate(casterSeatId);
        s.totalShieldAbsorbed += amount;
    }

    public static PlayerStats GetStats(int seatId)
    {
        // Reading an unknown seat also creates its entry, so the result is all zeros rather than
        // null.
        return GetOrCreate(seatId);
    }

    public static void Clear()
    {
        stats.Clear();
    }
}
