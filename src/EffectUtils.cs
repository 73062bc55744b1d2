/*
 * Applies damage, healing records and health sharing for card effects, and mirrors each
 * NetworkPlayer change onto its CombatUnit. ApplyDamageToTarget and ApplyMagicDamage run the same
 * pipeline: immunity, caster exemptions, confusion, rank and block checks, then the
 * incoming-damage modifier, Weak doubling, shadow shards, shield, health loss, lifesteal, thorn
 * reflection and a burning tick. Defense is not subtracted here, so callers pass damage they have
 * already reduced by it. Health changes spread to other HPShare holders through SyncHPShare, and
 * SyncToCombatUnit runs after each state change so units and UI match the networked values.
 */
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// 效果工具类，提供伤害应用、伤害处理等静态方法
/// 被各种卡牌效果类调用
/// </summary>
public static class EffectUtils
{
    /// <summary>
    /// 应用伤害到目标（考虑目标防御和护盾）
    /// </summary>
    /// <param name="target">目标玩家</param>
    /// <param name="damage">基础伤害值</param>
    /// <param name="isRealDamage">是否为真实伤害（无视防御和护盾）</param>
    /// <param name="casterSeatId">施法者ID（用于记录伤害和触发事件）</param>
    public static void ApplyDamageToTarget(NetworkPlayer target, int damage, bool isRealDamage, int casterSeatId = 0)
    {
        // A null target, or damage of zero or less, leaves all state untouched. Callers can
        // therefore pass a defense-reduced value that fell to 0 without guarding it.
        if (target == null || damage <= 0) return;

        // 无敌检查
        if (BuffManager.Instance?.HasBuff(target.seatId, BuffType.Immunity) == true)
            return;


        // 天外来客免疫：施法者正在使用第7号卡且目标是铁血战士时，免疫真实伤害
        if (isRealDamage && casterSeatId > 0)
        {
            // This exemption needs the caster's active card context to hold card id 7 and the
            // target's character name to match. It applies only to real damage from a known
            // caster, and it returns before confusion, block or any shield is touched.
            NetworkPlayer skillUser = NetworkPlayer.GetBySeatId(casterSeatId);
            if (skillUser != null && skillUser.currentCardContext.active && skillUser.currentCardContext.cardId == 7 &&
                target.characterData != null && target.characterData.characterName == "铁血战士")
            {
                target.ShowSkillTip("天外来客！渡客伤害免疫");
                return;
            }
        }

        // 混乱检查：攻击者有50%几率无效果（真实伤害也会受影响）
        if (casterSeatId > 0)
        {
            NetworkPlayer confusedCaster = NetworkPlayer.GetBySeatId(casterSeatId);
            if (confusedCaster != null && confusedCaster.pendingConfusion)
            {
                // Random.value lies in [0,1], so each call is an even roll. A card that hits
                // several times or several targets rolls once per hit.
                if (UnityEngine.Random.value < 0.5f)
                {
                    confusedCaster.ShowSkillTip("混乱！伤害无效");
                    return;
                }
            }
        }

        // 智勇双全检查：下等兵无法伤害上等兵
        if (casterSeatId > 0)
        {
            bool casterHasBottom = BuffManager.Instance?.HasBuff(casterSeatId, BuffType.Bottom) == true;
            bool targetHasTop = BuffManager.Instance?.HasBuff(target.seatId, BuffType.Top) == true;
            // The hit is stopped only when a Bottom caster meets a Top target. The target's unit
            // is still resynced before returning.
            if (casterHasBottom && targetHasTop)
            {
                var casterNP = NetworkPlayer.GetBySeatId(casterSeatId);
                casterNP?.ShowSkillTip("无法攻击该目标！");
                SyncToCombatUnit(target);
                return;
            }
        }

        // 格挡检查（在伤害应用前）
        if (BuffManager.Instance?.HasBuff(target.seatId, BuffType.Block) == true)
        {
            // Block is spent by the first hit it stops. A card that calls this twice, such as a
            // physical hit followed by a real hit, loses only the first one.
            BuffManager.Instance.RemoveBuff(target.seatId, BuffType.Block);
            target.ShowSkillTip("格挡！攻击被抵御");
            SyncToCombatUnit(target);
            return;  // 整次攻击被抵御（无论物理/魔法/真实）
        }

        // 钢铁术士：减伤（在所有伤害类型之前应用）
        damage = target.ModifyIncomingDamage(damage);

        // 虚弱buff：目标受到的所有伤害×2（在所有防御、影盾、护盾计算之前）
        if (BuffManager.Instance?.HasBuff(target.seatId, BuffType.Weak) == true)
        {
            // Doubling comes after the incoming-damage modifier. For example, if the modifier
            // returns 2 for an input of 3, Weak makes it 4, and shards and shield then consume
            // that doubled value.
            damage *= 2;
        }

        // 影盾碎片消耗（仅非真实伤害）
        int effectiveDamage = damage;
        if (!isRealDamage)
        {
            // Each shard cancels one point and then deals 2 magic damage to its holder, credited
            // to the seat that cast the shield. With 3 damage and 2 shards, 2 points are
            // cancelled, 1 gets through, and the holder takes two 2-point magic hits.
            while (effectiveDamage > 0 && target.shadowShield > 0)
            {
                target.shadowShield--;
                effectiveDamage--;
                // 影盾碎裂触发法术伤害（使用施术者ID），碎裂伤害不再消耗其余影盾
                int restShards = target.shadowShield;
                // Shards are hidden while the 2-point burst runs, so the nested ApplyMagicDamage
                // call cannot consume them. They are restored for the next loop pass.
                target.shadowShield = 0;
                ApplyMagicDamage(target, 2, target.shadowShieldCasterSeatId);
                target.shadowShield = restShards;
                target.ShowSkillTip("影盾破碎！受到2点法术伤害");
            }
        }
        // 同步影盾碎片到客户端
        target.SyncShadowShieldClientRpc(target.networkSeatId.Value, target.shadowShield);
        SyncToCombatUnit(target);

        // 触发伤害事件（使用 casterSeatId 获取施法者，不依赖 currentCardContext 状态时序）
        if (effectiveDamage > 0 && casterSeatId > 0)
        {
            // DamageDealt fires before the shield absorbs anything. Listeners therefore see the
            // post-shard amount even when the shield later soaks all of it.
            var caster = NetworkPlayer.GetBySeatId(casterSeatId);
            DamageType damageType = isRealDamage ? DamageType.Real : DamageType.Physical;
            GameEvents.TriggerDamageDealt(caster, target, effectiveDamage, damageType);
        }

        // 伤害：优先扣护盾
        if (!isRealDamage && target.currentShield.Value > 0)
        {
            // Real damage skips this block. 5 damage against 3 shield gives absorbed 3, effective
            // 2 and shield 0. 2 damage against 3 shield gives absorbed 2, effective 0 and shield
            // 1.
            int absorbed;
            if (target.currentShield.Value >= effectiveDamage)
            {
                absorbed = effectiveDamage;
                effectiveDamage = 0;
            }
            else
            {
                absorbed = target.currentShield.Value;
                effectiveDamage -= target.currentShield.Value;
            }
            target.currentShield.Value = Mathf.Max(0, target.currentShield.Value - absorbed);
            
            // 记录护盾吸收
            if (target.shieldCasterSeatId > 0)
            {
                // Absorption is credited to whoever cast the shield, not to its holder. A shield
                // with no recorded caster seat is not counted.
                CombatRecord.RecordShieldAbsorbed(target.shieldCasterSeatId, absorbed);
            }
            
            // 触发护盾吸收伤害事件
            GameEvents.TriggerShieldAbsorbed(target, absorbed, casterSeatId);
        }

        // 有效伤害（用于记录和血量扣减）
        if (effectiveDamage > 0 && casterSeatId > 0)
        {
            // From here on effectiveDamage is what reaches health. Damage records, AttackLanded
            // and lifesteal all use this post-shield amount.
            var sourcePlayer = NetworkPlayer.GetBySeatId(casterSeatId);
            CombatRecord.RecordDamage(casterSeatId, effectiveDamage, isRealDamage ? DamageType.Real : DamageType.Physical);
            GameEvents.TriggerAttackLanded(sourcePlayer);
        }

        if (effectiveDamage > 0)
        {
            // 记录被攻击
            CombatRecord.RecordDamageTaken(target.seatId, effectiveDamage);
        }

        // 实际扣血
        target.currentHealth.Value -= effectiveDamage;

        // *** 血量共享：联动 ***
        if (effectiveDamage > 0)
        {
            // Only the damaged player's delta is spread. Players changed by SyncHPShare do not
            // spread it further.
            SyncHPShare(target, -effectiveDamage);
        }

        // 伤害事件 + 吸血（effectiveDamage > 0 时统一处理，不受护盾吸收者影响）
        if (effectiveDamage > 0)
        {
            NetworkPlayer source = casterSeatId > 0 ? NetworkPlayer.GetBySeatId(casterSeatId) : null;
            GameEvents.TriggerDamageTaken(target, source, effectiveDamage);

            // 吸血
            if (source != null && effectiveDamage > 0 && source.lifestealPercent > 0)
            {
                // Integer division rounds down, and the heal is capped at the source's missing HP.
                // 3 damage at 50% gives 1; 1 damage at 50% gives 0, so nothing happens.
                int lifestealAmount = Mathf.Min(effectiveDamage * source.lifestealPercent / 100, source.maxHealth.Value - source.currentHealth.Value);
                if (lifestealAmount > 0)
                {
                    source.currentHealth.Value += lifestealAmount;
                    RecordHealing(casterSeatId, lifestealAmount);
                    SyncHPShare(source, lifestealAmount);
                    SyncToCombatUnit(source);
                }
            }
        }

        // 荆棘反弹（被攻击方有荆棘 buff，反弹给攻击方）
        // 使用 casterSeatId 而非 currentCardContext.active，避免跨伤害立即返回时的时序问题
        if (effectiveDamage > 0 && casterSeatId > 0)
        {
            // Thorns react only when damage reached health and a caster is known. The reflection
            // edits the caster's shield and health directly instead of calling back into this
            // method, so the caster's Immunity, shards and lifesteal are not consulted.
            bool targetHasThorn = BuffManager.Instance?.HasBuff(target.seatId, BuffType.Thorn) == true;
            if (targetHasThorn)
            {
                NetworkPlayer reflectTarget = NetworkPlayer.GetBySeatId(casterSeatId);
                if (reflectTarget != null)
                {
                    // A Block on the caster is spent to cancel the reflection. In that case the
                    // Thorn holder does not get its heal either.
                    bool reflectHasBlock = BuffManager.Instance.HasBuff(casterSeatId, BuffType.Block);
                    if (reflectHasBlock)
                    {
                        BuffManager.Instance.RemoveBuff(casterSeatId, BuffType.Block);
                        reflectTarget.ShowSkillTip("格挡！荆棘反弹被抵御");
                        SyncToCombatUnit(reflectTarget);
                    }
                    else
                    {
                        // Reflection is a fixed 1 point minus the caster's MDef, doubled by Weak.
                        // MDef 0 gives 1, MDef 0 with Weak gives 2, and MDef 1 or more gives 0,
                        // which Weak cannot raise.
                        int reflectDmg = Mathf.Max(0, 1 - reflectTarget.currentMDef);
                        if (BuffManager.Instance?.HasBuff(casterSeatId, BuffType.Weak) == true)
                            reflectDmg *= 2;

                        if (reflectDmg > 0)
                        {
                            if (reflectTarget.currentShield.Value > 0)
                            {
                                int reflectAbsorbed = Mathf.Min(reflectDmg, reflectTarget.currentShield.Value);
                                reflectTarget.currentShield.Value -= reflectAbsorbed;
                                reflectDmg -= reflectAbsorbed;
                            }
                            if (reflectDmg > 0)
                            {
                                reflectTarget.currentHealth.Value -= reflectDmg;
                                SyncHPShare(reflectTarget, -reflectDmg);
                                // A caster killed by the reflection gets its death event here,
                                // apart from the target's own death check below.
                                if (reflectTarget.currentHealth.Value <= 0)
                                {
                                    reflectTarget.PlayDeathVoiceOnClient();
                                    GameEvents.TriggerDeath(reflectTarget);
                                }
                            }
                        }
                        SyncToCombatUnit(reflectTarget);

                        // 荆棘回血（被攻击方回3HP，只增不减）
                        int healAmt = Mathf.Min(3, target.maxHealth.Value - target.currentHealth.Value);
                        // The heal is capped at missing HP, so a holder at 9 of 10 gains 1. It is
                        // credited to the holder's seat and, unlike lifesteal, is not passed
                        // through HPShare.
                        if (healAmt > 0)
                        {
                            target.currentHealth.Value += healAmt;
                            RecordHealing(target.seatId, healAmt);
                        }
                        SyncToCombatUnit(target);
                    }
                }
            }
        }

        // 灼烧中buff：每次受伤额外1点魔法伤害
        int hpBeforeBurning = target.currentHealth.Value;
        // Burning runs after thorns and lifesteal, even when the shield soaked the whole hit.
        // Every call that passes the early checks reaches this point.
        TryApplyBurning(target, casterSeatId);

        // Health is sampled before burning, so a fully absorbed hit that burning still hurt plays
        // the hurt voice and can end in death.
        if (effectiveDamage > 0 || target.currentHealth.Value < hpBeforeBurning)
        {
            target.PlayHurtVoiceOnClient();
            if (target.currentHealth.Value <= 0)
            {
                target.PlayDeathVoiceOnClient();
                GameEvents.TriggerDeath(target);
            }
        }

        // This final sync picks up health changed by the thorn heal and by burning after the
        // earlier syncs.
        SyncToCombatUnit(target);
    }

    /// <summary>
    /// 应用魔法伤害到目标（考虑护盾、影盾）
    /// </summary>
    public static void ApplyMagicDamage(NetworkPlayer target, int damage, int casterSeatId = 0)
    {
        // The guards match ApplyDamageToTarget, but this path has no real-damage flag, so shards
        // and shield always apply.
        if (target == null || damage <= 0) return;

        // 无敌检查
        if (BuffManager.Instance?.HasBuff(target.seatId, BuffType.Immunity) == true)
            return;

        // 施法者正在使用第19号卡且目标是铁血战士时，改按真实伤害处理
        if (casterSeatId > 0)
        {
            NetworkPlayer skillUser = NetworkPlayer.GetBySeatId(casterSeatId);
            // With card id 19 active and a target with the matching name, the whole hit goes to
            // ApplyDamageToTarget as real damage, skipping shards and shield. Confusion and block
            // are then checked there, once, not here.
            if (skillUser != null && skillUser.currentCardContext.active && skillUser.currentCardContext.cardId == 19 &&
                target.characterData != null && target.characterData.characterName == "铁血战士")
            {
                ApplyDamageToTarget(target, damage, true, casterSeatId);
                return;
            }
        }

        // 混乱检查：攻击者有50%几率无效果（魔法伤害也会受影响）
        if (casterSeatId > 0)
        {
            NetworkPlayer confusedCaster = NetworkPlayer.GetBySeatId(casterSeatId);
            if (confusedCaster != null && confusedCaster.pendingConfusion)
            {
                if (UnityEngine.Random.value < 0.5f)
                {
                    confusedCaster.ShowSkillTip("混乱！伤害无效");
                    return;
                }
            }
        }
        
        // 智勇双全检查：下等兵无法伤害上等兵
        if (casterSeatId > 0)
        {
            bool casterHasBottom = BuffManager.Instance?.HasBuff(casterSeatId, BuffType.Bottom) == true;
            bool targetHasTop = BuffManager.Instance?.HasBuff(target.seatId, BuffType.Top) == true;
            if (casterHasBottom && targetHasTop)
            {
                var casterNP = NetworkPlayer.GetBySeatId(casterSeatId);
                casterNP?.ShowSkillTip("无法攻击该目标！");
                SyncToCombatUnit(target);
                return;
            }
        }

        // 格挡检查（在伤害应用前）
        if (BuffManager.Instance?.HasBuff(target.seatId, BuffType.Block) == true)
        {
            BuffManager.Instance.RemoveBuff(target.seatId, BuffType.Block);
            target.ShowSkillTip("格挡！攻击被抵御");
            SyncToCombatUnit(target);
            return;  // 整次攻击被抵御
        }

        // 钢铁术士：减伤
        damage = target.ModifyIncomingDamage(damage);

        // 虚弱buff：目标受到的所有伤害×2（在所有防御、影盾、护盾计算之前）
        if (BuffManager.Instance?.HasBuff(target.seatId, BuffType.Weak) == true)
        {
            // The order is the same as the physical path: modifier first, then Weak doubling, and
            // only then shards and shield.
            damage *= 2;
        }

        int effectiveDamage = damage;

        // 影盾碎片消耗
        while (effectiveDamage > 0 && target.shadowShield > 0)
        {
            target.shadowShield--;
            effectiveDamage--;
            int restShards = target.shadowShield;   // 碎裂伤害不再消耗其余影盾
            target.shadowShield = 0;
            // The nested call sees zero shards, so it never bursts again. Its own burning, thorn
            // and death handling still run, with the shield caster as source.
            ApplyMagicDamage(target, 2, target.shadowShieldCasterSeatId);
            target.shadowShield = restShards;
            target.ShowSkillTip("影盾破碎！受到2点法术伤害");
        }
        // 同步影盾碎片到客户端
        target.SyncShadowShieldClientRpc(target.networkSeatId.Value, target.shadowShield);
        SyncToCombatUnit(target);

        // 记录造成伤害（出牌者）
        if (effectiveDamage > 0 && casterSeatId > 0)
        {
            // DamageDealt is reported as Magic, before shield absorption.
            GameEvents.TriggerDamageDealt(NetworkPlayer.GetBySeatId(casterSeatId), target, effectiveDamage, DamageType.Magic);
        }

        // 伤害：优先扣护盾
        if (target.currentShield.Value > 0)
        {
            // Shield absorption is never skipped here. The arithmetic is the same: 4 damage
            // against 6 shield leaves 2 shield and 0 effective.
            int absorbed;
            if (target.currentShield.Value >= effectiveDamage)
            {
                absorbed = effectiveDamage;
                effectiveDamage = 0;
            }
            else
            {
                absorbed = target.currentShield.Value;
                effectiveDamage -= target.currentShield.Value;
            }
            target.currentShield.Value = Mathf.Max(0, target.currentShield.Value - absorbed);
            
            // 记录护盾吸收
            if (target.shieldCasterSeatId > 0)
            {
                CombatRecord.RecordShieldAbsorbed(target.shieldCasterSeatId, absorbed);
            }
            
            // 触发护盾吸收伤害事件
            GameEvents.TriggerShieldAbsorbed(target, absorbed, casterSeatId);
        }

        // 有效伤害
        if (effectiveDamage > 0 && casterSeatId > 0)
        {
            var sourcePlayer = NetworkPlayer.GetBySeatId(casterSeatId);
            CombatRecord.RecordDamage(casterSeatId, effectiveDamage, DamageType.Magic);
            GameEvents.TriggerAttackLanded(sourcePlayer);
        }

        if (effectiveDamage > 0)
        {
            CombatRecord.RecordDamageTaken(target.seatId, effectiveDamage);
        }

        target.currentHealth.Value -= effectiveDamage;

        // 血量共享
        if (effectiveDamage > 0)
        {
            SyncHPShare(target, -effectiveDamage);
        }

        // 伤害事件 + 吸血（effectiveDamage > 0 时统一处理，不受护盾吸收者影响）
        if (effectiveDamage > 0)
        {
            NetworkPlayer source = casterSeatId > 0 ? NetworkPlayer.GetBySeatId(casterSeatId) : null;
            GameEvents.TriggerDamageTaken(target, source, effectiveDamage);

            // 吸血
            if (source != null && effectiveDamage > 0 && source.lifestealPercent > 0)
            {
                int lifestealAmount = Mathf.Min(effectiveDamage * source.lifestealPercent / 100, source.maxHealth.Value - source.currentHealth.Value);
                if (lifestealAmount > 0)
                {
                    source.currentHealth.Value += lifestealAmount;
                    RecordHealing(casterSeatId, lifestealAmount);
                    SyncHPShare(source, lifestealAmount);
                    SyncToCombatUnit(source);
                }
            }
        }

        // 荆棘反弹（使用 casterSeatId 而非 currentCardContext.active）
        if (effectiveDamage > 0 && casterSeatId > 0)
        {
            bool targetHasThorn = BuffManager.Instance?.HasBuff(target.seatId, BuffType.Thorn) == true;
            if (targetHasThorn)
            {
                NetworkPlayer reflectTarget = NetworkPlayer.GetBySeatId(casterSeatId);
                if (reflectTarget != null)
                {
                    bool reflectHasBlock = BuffManager.Instance.HasBuff(casterSeatId, BuffType.Block);
                    if (reflectHasBlock)
                    {
                        BuffManager.Instance.RemoveBuff(casterSeatId, BuffType.Block);
                        reflectTarget.ShowSkillTip("格挡！荆棘反弹被抵御");
                        SyncToCombatUnit(reflectTarget);
                    }
                    else
                    {
                        // The reflection is computed exactly as in ApplyDamageToTarget, whatever
                        // the damage type of the hit that triggered it.
                        int reflectDmg = Mathf.Max(0, 1 - reflectTarget.currentMDef);
                        if (BuffManager.Instance?.HasBuff(casterSeatId, BuffType.Weak) == true)
                            reflectDmg *= 2;

                        if (reflectDmg > 0)
                        {
                            if (reflectTarget.currentShield.Value > 0)
                            {
                                int reflectAbsorbed = Mathf.Min(reflectDmg, reflectTarget.currentShield.Value);
                                reflectTarget.currentShield.Value -= reflectAbsorbed;
                                reflectDmg -= reflectAbsorbed;
                            }
                            if (reflectDmg > 0)
                            {
                                reflectTarget.currentHealth.Value -= reflectDmg;
                                SyncHPShare(reflectTarget, -reflectDmg);
                                if (reflectTarget.currentHealth.Value <= 0)
                                {
                                    reflectTarget.PlayDeathVoiceOnClient();
                                    GameEvents.TriggerDeath(reflectTarget);
                                }
                            }
                        }
                        SyncToCombatUnit(reflectTarget);

                        // 荆棘回血（被攻击方回3HP）
                        int healAmt = Mathf.Min(3, target.maxHealth.Value - target.currentHealth.Value);
                        if (healAmt > 0)
                        {
                            target.currentHealth.Value += healAmt;
                            RecordHealing(target.seatId, healAmt);
                        }
                        SyncToCombatUnit(target);
                    }
                }
            }
        }

        // 灼烧中buff：每次受伤额外1点魔法伤害
        int hpBeforeBurning = target.currentHealth.Value;
        // Burning also ticks once per magic hit, including each 2-point shard burst, since those
        // bursts go through this method.
        TryApplyBurning(target, casterSeatId);

        if (effectiveDamage > 0 || target.currentHealth.Value < hpBeforeBurning)
        {
            target.PlayHurtVoiceOnClient();
            if (target.currentHealth.Value <= 0)
            {
                target.PlayDeathVoiceOnClient();
                GameEvents.TriggerDeath(target);
            }
        }

        SyncToCombatUnit(target);
    }

    /// <summary>
    /// 对目标造成溅射伤害
    /// 不触发死亡逻辑与事件链，只记录伤害
    /// </summary>
    public static void ApplySplashDamage(NetworkPlayer caster, NetworkPlayer target)
    {
        // Dead targets are skipped up front. The caster is dereferenced with no null check, so
        // callers must pass a caster object.
        if (target == null || target.currentHealth.Value <= 0) return;

        // 混乱检查：攻击者有50%几率无效果
        if (caster.pendingConfusion && UnityEngine.Random.value < 0.5f)
        {
            caster.ShowSkillTip("混乱！溅射无效");
            return;
        }

        // 智勇双全检查：下等兵无法伤害上等兵
        bool casterHasBottom = BuffManager.Instance?.HasBuff(caster.seatId, BuffType.Bottom) == true;
        bool targetHasTop = BuffManager.Instance?.HasBuff(target.seatId, BuffType.Top) == true;
        // Unlike the direct-damage methods, a hit stopped by rank shows no tip.
        if (casterHasBottom && targetHasTop)
        {
            SyncToCombatUnit(target);
            return;
        }

        // 格挡检查
        if (BuffManager.Instance?.HasBuff(target.seatId, BuffType.Block) == true)
        {
            BuffManager.Instance.RemoveBuff(target.seatId, BuffType.Block);
            target.ShowSkillTip("格挡！溅射被抵御");
            SyncToCombatUnit(target);
            return;
        }

        // 根据 caster 的 pendingDamageType 计算真实防御减伤
        int damage = 0;
        // Splash is always 1 base point reduced by the matching defense. Physical with Def 1 gives
        // 0, Magic with MDef 0 gives 1, and Real gives 1. Any other damage type leaves 0.
        switch (caster.pendingDamageType)
        {
            case DamageType.Physical:
                damage = Mathf.Max(0, 1 - target.currentDef);
                break;
            case DamageType.Magic:
                damage = Mathf.Max(0, 1 - target.currentMDef);
                break;
            case DamageType.Real:
                damage = 1; // 真实伤害无视防御
                break;
        }

        // 虚弱buff：目标受伤×2
        if (BuffManager.Instance?.HasBuff(target.seatId, BuffType.Weak) == true)
            damage *= 2;

        // 护盾吸收
        if (damage > 0 && target.currentShield.Value > 0)
        {
            int absorbed = Mathf.Min(damage, target.currentShield.Value);
            target.currentShield.Value -= absorbed;
            damage -= absorbed;
        }

        // 执行伤害（不检查死亡、不触发事件链）
        if (damage > 0)
        {
            // Splash checks no Immunity, incoming-damage modifier, shadow shards, thorns or
            // burning, and fires no game events. Only the records, HPShare and the units are
            // updated.
            target.currentHealth.Value -= damage;
            CombatRecord.RecordDamage(caster.seatId, damage, caster.pendingDamageType);
            CombatRecord.RecordDamageTaken(target.seatId, damage);
            SyncHPShare(target, -damage);

            // 施法者吸血
            if (caster.lifestealPercent > 0)
            {
                // Lifesteal uses the post-shield splash amount, capped at missing HP. At 100% a
                // 1-point splash heals 1 and a weakened 2-point splash heals 2. The units are
                // synced only when damage landed.
                int healAmt = Mathf.Min(damage * caster.lifestealPercent / 100, caster.maxHealth.Value - caster.currentHealth.Value);
                if (healAmt > 0)
                {
                    caster.currentHealth.Value += healAmt;
                    RecordHealing(caster.seatId, healAmt);
                    SyncHPShare(caster, healAmt);
                }
            }

            SyncToCombatUnit(target);
            SyncToCombatUnit(caster);
        }

        // The tip shows the amount after shield absorption, which can be 0.
        caster.ShowSkillTip($"溅射！造成{damage}点伤害");
    }

    /// <summary>
    /// 静态方法：记录治疗（用于治疗量统计）
    /// 供需要直接修改 HP 的卡牌效果调用
    /// </summary>
    public static void RecordHealing(int casterSeatId, int amount)
    {
        // This passes through to CombatRecord, so card effects can record healing without
        // referring to it. The seat passed in is the one credited.
        CombatRecord.RecordHealing(casterSeatId, amount);
    }

    /// <summary>
    /// 静态方法：灼烧中buff触发魔法伤害
    /// 每次受伤时调用，检查目标是否有灼烧中buff，有则额外1点魔法伤害
    /// 此函数内部不调用 ApplyDamageToTarget，避免无限递归
    /// </summary>
    public static void TryApplyBurning(NetworkPlayer target, int casterSeatId)
    {
        if (target == null) return;
        // Only BuffType.Burning triggers this. A missing BuffManager also returns here, because
        // the null-propagated result is not true.
        if (BuffManager.Instance?.HasBuff(target.seatId, BuffType.Burning) != true) return;

        // 格挡可抵御灼烧
        if (BuffManager.Instance.HasBuff(target.seatId, BuffType.Block))
        {
            // A Block spent here is gone for the next hit, and this path returns before the unit
            // sync.
            BuffManager.Instance.RemoveBuff(target.seatId, BuffType.Block);
            target.ShowSkillTip("格挡！灼烧被抵御");
            return;
        }

        // 魔法防御减伤，护盾可吸收
        int burnDmg = Mathf.Max(0, 1 - target.currentMDef);
        // This uses the same 1-point formula as thorns: MDef 0 gives 1, Weak makes it 2, and MDef
        // 1 or more gives 0.
        if (BuffManager.Instance?.HasBuff(target.seatId, BuffType.Weak) == true)
            burnDmg *= 2;

        if (burnDmg > 0)
        {
            if (target.currentShield.Value > 0)
            {
                int absorbed = Mathf.Min(burnDmg, target.currentShield.Value);
                target.currentShield.Value -= absorbed;
                burnDmg -= absorbed;
            }
            if (burnDmg > 0)
            {
                target.currentHealth.Value -= burnDmg;
                SyncHPShare(target, -burnDmg);
            }
        }
        // Records use burnDmg after shield absorption, so a fully absorbed tick records nothing.
        // No events fire here, so hurt and death handling depend on the caller's health
        // comparison.
        if (casterSeatId > 0 && burnDmg > 0)
        {
            CombatRecord.RecordDamage(casterSeatId, burnDmg, DamageType.Magic);
        }
        if (burnDmg > 0)
        {
            CombatRecord.RecordDamageTaken(target.seatId, burnDmg);
        }
        SyncToCombatUnit(target);
    }

    /// <summary>
    /// 静态方法：血量共享联动
    /// 当任意有 HPShare buff 的玩家血量发生变化时，其他有 HPShare buff 的玩家同步变化
    /// </summary>
    public static void SyncHPShare(NetworkPlayer changed, int delta)
    {
        // delta is signed: positive for a heal, negative for damage. The changed player's own
        // health has already been updated by the caller.
        if (changed == null || delta == 0) return;
        if (BuffManager.Instance == null) return;
        // Nothing spreads unless the source itself holds HPShare.
        if (!BuffManager.Instance.HasBuff(changed.seatId, BuffType.HPShare)) return;

        var allPlayers = NetworkPlayer.GetAllPlayers();
        if (allPlayers == null) return;

        foreach (var player in allPlayers)
        {
            if (player == changed) continue;
            if (BuffManager.Instance.HasBuff(player.seatId, BuffType.HPShare))
            {
                if (delta > 0)
                {
                    // Heals are capped at each sharer's missing HP, so a sharer at 10 of 10 gains
                    // 0 from a +3 heal.
                    int clampedHeal = Mathf.Min(delta, player.maxHealth.Value - player.currentHealth.Value);
                    player.currentHealth.Value += clampedHeal;
                }
                else
                {
                    // Damage clamps each sharer at 0 and raises death only on the change from
                    // alive to dead. A sharer already at 0 does not die twice.
                    bool wasAlive = player.currentHealth.Value > 0;
                    player.currentHealth.Value += delta;
                    if (player.currentHealth.Value <= 0)
                    {
                        player.currentHealth.Value = 0;
                        if (wasAlive)
                        {
                            player.PlayDeathVoiceOnClient();
                            GameEvents.TriggerDeath(player);
                        }
                    }
                }
                // 注意：收到 HPShare 联动变化的 player 不触发 HP Share 重算，避免无限循环
                SyncToCombatUnit(player);
            }
        }
    }

    /// <summary>
    /// 同步 NetworkPlayer 属性到对应的 CombatUnit
    /// </summary>
    public static void SyncToCombatUnit(NetworkPlayer np)
    {
        if (np == null) return;
        // The unit is looked up by networkSeatId.Value, while the damage methods key buffs on
        // seatId. A player without a unit is skipped. Each listed stat is copied, then the UI is
        // redrawn once.
        var unit = CombatUnit.GetBySeatId(np.networkSeatId.Value);
        if (unit != null)
        {
            unit.currentHP = np.currentHealth.Value;
            unit.currentDP = np.currentShield.Value;
            unit.currentShadowShield = np.shadowShield;
            unit.currentAtk = np.currentAtk;
            unit.currentDef = np.currentDef;
            unit.currentAp = np.currentAp;
            unit.currentMDef = np.currentMDef;
            unit.UpdateAllUI();
        }
    }
}
