/*
 * Delayed cast held by the caster. Once remaining turns reach zero it fires its chant effect, but
 * only while the paired Chanted marker is still on the target seat stored in value, or on any
 * enemy when value is -1. OnTurnStart cancels the chant by setting the count to -1 once no marker
 * is left, and IsExpired treats that as expired. TryExecute and ExecuteImmediately run the effect
 * chosen by chantType and then strip the paired markers. The YanLv2 effect chains into a new
 * YanLv3 chant and marker.
 */
using UnityEngine;

public class ChantingBuff : BuffBase
{
    /// <summary>
    /// Selects the branch in ExecuteEffect; values 2 to 6 are handled and any other value runs no
    /// effect.
    /// </summary>
    public int chantType;
    /// <summary>
    /// Base damage added to the caster's attack in the physical chant effects.
    /// </summary>
    public int cardAd;

    /// <summary>
    /// Maps each Chanting type to its Chanted marker; any type not listed falls back to
    /// WuDingChanted.
    /// </summary>
    private BuffType GetPairedChantedType()
    {
        switch (buffType)
        {
            case BuffType.WuDingChanting:
                return BuffType.WuDingChanted;
            case BuffType.YingHuangChanting:
                return BuffType.YingHuangChanted;
            case BuffType.RequiemChanting:
                return BuffType.RequiemChanted;
            case BuffType.YanLv2Chanting:
                return BuffType.YanLv2Chanted;
            case BuffType.YanLv3Chanting:
                return BuffType.YanLv3Chanted;
            default:
                return BuffType.WuDingChanted;
        }
    }

    /// <summary>
    /// This override never decrements remainingTurns; it only forces -1 when the marker is gone.
    /// </summary>
    public override void OnTurnStart(NetworkPlayer owner)
    {
        bool chantedActive = IsChantedStillActive(owner);
        Debug.Log($"[ChantingBuff] OnTurnStart: {buffType}, remainingTurns={remainingTurns}, IsChantedStillActive={chantedActive}, owner={owner.seatId}");
        
        if (!chantedActive)
        {
            remainingTurns = -1;
            return;
        }
    }

    /// <summary>
    /// A count of zero is not expired, so a chant that reaches zero stays until TryExecute fires
    /// it.
    /// </summary>
    public override bool IsExpired() => remainingTurns < 0;

    public override bool TryExecute(NetworkPlayer owner)
    {
        Debug.Log($"[ChantingBuff] TryExecute: {buffType}, remainingTurns={remainingTurns}, owner={owner.seatId}");
        
        // Any positive count means the chant is still winding up, so nothing fires yet.
        if (remainingTurns > 0)
            return false;

        bool chantedActive = IsChantedStillActive(owner);
        Debug.Log($"[ChantingBuff] TryExecute IsChantedStillActive={chantedActive}");
        
        if (!chantedActive)
        {
            return false;
        }

        // -1 means an area chant with no single target; any other value is read as the target's
        // seat id.
        NetworkPlayer target = value == -1 ? null : NetworkPlayer.GetBySeatId(value);
        Debug.Log($"[ChantingBuff] TryExecute 执行效果! chantType={chantType}");
        ExecuteEffect(owner, target);
        RemoveChantedBuffs(owner);
        // True reports that the chant fired this call.
        return true;
    }

    private bool IsChantedStillActive(NetworkPlayer owner)
    {
        BuffType chantedType = GetPairedChantedType();
        
        // Area chant: it stays active while at least one enemy still carries the marker.
        if (value == -1)
        {
            foreach (var enemy in owner.GetAllEnemies())
            {
                if (BuffManager.Instance.HasBuff(enemy.seatId, chantedType))
                {
                    return true;
                }
            }
            return false;
        }
        else
        {
            var target = NetworkPlayer.GetBySeatId(value);
            // Single-target chant: a seat with no player counts as inactive.
            if (target != null)
            {
                return BuffManager.Instance.HasBuff(value, chantedType);
            }
        }
        return false;
    }

    private void ExecuteEffect(NetworkPlayer caster, NetworkPlayer target)
    {
        // Each case floors its damage at zero. Cases 3, 5 and 6 dereference target, so they need a
        // single-target chant.
        switch (chantType)
        {
            case 2:
                var wuDingEnemies = caster.GetAllEnemies();
                // Only the first living enemy's damage is kept for the tip text; enemies at 0 HP
                // are skipped.
                int wuDingFirstDamage = 0;
                bool wuDingIsFirst = true;
                foreach (var enemy in wuDingEnemies)
                {
                    if (enemy.currentHealth.Value > 0)
                    {
                        // E.g. cardAd 4, attack 3 and enemy defense 5 give 2 damage; any defense
                        // of 7 or more gives 0.
                        int damage = Mathf.Max(0, cardAd + caster.currentAtk - enemy.currentDef);
                        EffectUtils.ApplyDamageToTarget(enemy, damage, false, caster.seatId);
                        if (wuDingIsFirst)
                        {
                            wuDingFirstDamage = damage;
                            wuDingIsFirst = false;
                        }
                    }
                }
                caster.ShowSkillTip($"五丁开山！对所有敌人造成{wuDingFirstDamage}点物理伤害");
                break;

            case 3:
                int yingHuangDamage = Mathf.Max(0, cardAd + caster.currentAtk - target.currentDef);
                EffectUtils.ApplyDamageToTarget(target, yingHuangDamage, false, caster.seatId);
                caster.ShowSkillTip($"荧皇！造成{yingHuangDamage}点物理伤害");
                break;

            case 4:
                var requiemEnemies = caster.GetAllEnemies();
                int requiemFirstDamage = 0;
                bool requiemIsFirst = true;
                foreach (var enemy in requiemEnemies)
                {
                    if (enemy.currentHealth.Value > 0)
                    {
                        // Requiem uses a fixed base of 3 plus ability power minus magic defense,
                        // and ignores cardAd.
                        int damage = Mathf.Max(0, 3 + caster.currentAp - enemy.currentMDef);
                        EffectUtils.ApplyMagicDamage(enemy, damage, caster.seatId);
                        if (requiemIsFirst)
                        {
                            requiemFirstDamage = damage;
                            requiemIsFirst = false;
                        }
                    }
                }
                caster.ShowSkillTip($"安魂曲！对所有敌人造成{requiemFirstDamage}点法术伤害");
                break;

            case 5:
                int yanLvSecondDamage = Mathf.Max(0, cardAd + caster.currentAtk - target.currentDef);
                EffectUtils.ApplyDamageToTarget(target, yanLvSecondDamage, false, caster.seatId);
                // Applies YanLv3Chanting to the caster and the YanLv3Chanted marker to the target,
                // so the next chant's active check finds its marker.
                BuffManager.Instance?.ApplyBuff(caster.seatId, BuffType.YanLv3Chanting, target.seatId, 1, 6, cardAd + 1);
                BuffManager.Instance?.ApplyBuff(target.seatId, BuffType.YanLv3Chanted, 0, 1, 0, 0);
                caster.ShowSkillTip($"闫闾扑地！二段伤害{yanLvSecondDamage}");
                break;

            case 6:
                int yanLvThirdDamage = Mathf.Max(0, cardAd + caster.currentAtk - target.currentDef);
                EffectUtils.ApplyDamageToTarget(target, yanLvThirdDamage, false, caster.seatId);
                caster.ShowSkillTip($"闫闾扑地！三段伤害{yanLvThirdDamage}");
                break;
        }
    }

    /// <summary>
    /// Mirrors IsChantedStillActive: it clears the marker from every enemy for area chants, or from
    /// the target seat otherwise.
    /// </summary>
    private void RemoveChantedBuffs(NetworkPlayer owner)
    {
        BuffType chantedType = GetPairedChantedType();
        
        if (value == -1)
        {
            foreach (var enemy in owner.GetAllEnemies())
            {
                BuffManager.Instance?.RemoveBuff(enemy.seatId, chantedType);
            }
        }
        else
        {
            BuffManager.Instance?.RemoveBuff(value, chantedType);
        }
    }

    /// <summary>
    /// Removing the chant also strips its markers, so a cancelled or finished chant leaves none
    /// behind.
    /// </summary>
    public override void OnRemoved(NetworkPlayer owner)
    {
        RemoveChantedBuffs(owner);
    }

    /// <summary>
    /// Fires the effect at once, ignoring remaining turns and marker state, then removes the
    /// markers and this chant from the caster.
    /// </summary>
    public void ExecuteImmediately(NetworkPlayer caster)
    {
        if (caster == null) return;

        NetworkPlayer target = value == -1 ? null : NetworkPlayer.GetBySeatId(value);
        // A single-target chant whose seat has no player skips the effect but is still cleaned up.
        if (value == -1 || target != null) ExecuteEffect(caster, target);
        RemoveChantedBuffs(caster);
        BuffManager.Instance?.RemoveBuff(caster.seatId, buffType);
    }

    /// <summary>
    /// Reverse of GetPairedChantedType, with the same WuDing fallback for any type not listed.
    /// </summary>
    public static BuffType GetChantingTypeForChanted(BuffType chantedType)
    {
        switch (chantedType)
        {
            case BuffType.WuDingChanted:
                return BuffType.WuDingChanting;
            case BuffType.YingHuangChanted:
                return BuffType.YingHuangChanting;
            case BuffType.RequiemChanted:
                return BuffType.RequiemChanting;
            case BuffType.YanLv2Chanted:
                return BuffType.YanLv2Chanting;
            case BuffType.YanLv3Chanted:
                return BuffType.YanLv3Chanting;
            default:
                return BuffType.WuDingChanting;
        }
    }
}
