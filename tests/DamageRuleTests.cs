/*
 * Checks how EffectUtils.ApplyDamageToTarget resolves one hit against shields, shadow shield
 * shards, thorns, burning and HP sharing. Each test starts a match through the GameTest harness
 * and prepares the target directly or through a seat's fatigue RPC. It then applies a single hit
 * and asserts on health, shield or the log. 黄止水 revives at 10 HP after his first death, so a
 * reading of 10 shows that a seat died.
 */
using Xunit;

public class DamageRuleTests : GameTest
{
    [Fact]
    public void ShieldAbsorbsBeforeHealth()
    {
        StartMatch("葬天帝", "桃花");
        NetworkPlayer target = NetworkPlayer.GetBySeatId(2);
        // Three shield against five damage: the shield absorbs 3 and drops to 0, and the remaining
        // 2 reach health.
        target.currentShield.Value = 3;
        int hp = target.currentHealth.Value;

        EffectUtils.ApplyDamageToTarget(target, 5, false, 1);

        Assert.Equal(0, target.currentShield.Value);
        Assert.Equal(hp - 2, target.currentHealth.Value);
    }

    [Fact]
    public void AnAttackerKilledByThornsDies()
    {
        StartMatch("黄止水", "桃花");
        // Fatigue 19 leaves seat 1 (黄止水, max 20) at 1 HP, so any reflected damage kills him.
        Do("as 0 NetworkPlayer#1.TakeFatigueDamageServerRpc 19");
        BuffManager.Instance.ApplyBuff(2, BuffType.Thorn, 1, 2);

        // Seat 1 strikes seat 2, which carries thorns, and the reflected damage takes the attacker
        // from 1 HP to 0.
        EffectUtils.ApplyDamageToTarget(NetworkPlayer.GetBySeatId(2), 2, true, 1);

        Assert.Equal(10, NetworkPlayer.GetBySeatId(1).currentHealth.Value);   // died, and 黄止水 revived at 10
    }

    [Fact]
    public void ABurningTickAfterAFullyShieldedHitStillKills()
    {
        StartMatch("葬天帝", "黄止水");
        NetworkPlayer target = NetworkPlayer.GetBySeatId(2);
        // Seat 2 drops to 1 HP, so a single burning tick is lethal.
        Do("as 1 NetworkPlayer#2.TakeFatigueDamageServerRpc 19");
        target.currentShield.Value = 2;
        BuffManager.Instance.ApplyBuff(2, BuffType.Burning, 1, 2);

        // The 2-point hit is fully absorbed by the 2 shield, yet the burning tick still takes the
        // last point.
        EffectUtils.ApplyDamageToTarget(target, 2, false, 1);

        Assert.Equal(10, target.currentHealth.Value);   // died, and 黄止水 revived at 10
    }

    [Fact]
    public void OnePointOfDamageBreaksOneShadowShieldShard()
    {
        StartMatch("葬天帝", "玉黄大帝");
        NetworkPlayer target = NetworkPlayer.GetBySeatId(2);
        // Grants three shards, so one point of damage should leave two.
        target.GainShadowShield(3, 1);

        EffectUtils.ApplyDamageToTarget(target, 1, false, 1);

        Assert.Equal(2, target.shadowShield);
        Assert.Equal(18, target.currentHealth.Value);   // the shard's 2 magic damage
    }

    [Fact]
    public void HpShareLeavesHoldersAloneWhenAnUnlinkedPlayerIsHurt()
    {
        StartMatch("葬天帝", "桃花");
        // Only seat 2 is linked, so damage to seat 1 must not spread to it.
        BuffManager.Instance.ApplyBuff(2, BuffType.HPShare, 1, 0);

        EffectUtils.ApplyDamageToTarget(NetworkPlayer.GetBySeatId(1), 3, true);

        Assert.Equal(17, NetworkPlayer.GetBySeatId(1).currentHealth.Value);
        Assert.Equal(20, NetworkPlayer.GetBySeatId(2).currentHealth.Value);
    }

    /// <summary>黄止水's passive revives him at 10 HP on his first death, so it shows whether the linked loss killed him.</summary>
    [Fact]
    public void HpShareLossToZeroIsADeath()
    {
        StartMatch("葬天帝", "黄止水");
        BuffManager.Instance.ApplyBuff(1, BuffType.HPShare, 1, 0);
        BuffManager.Instance.ApplyBuff(2, BuffType.HPShare, 1, 0);
        // Both seats are linked and seat 2 sits at 2 HP, so the 3 shared damage drives it through
        // zero.
        NetworkPlayer.GetBySeatId(2).currentHealth.Value = 2;

        EffectUtils.ApplyDamageToTarget(NetworkPlayer.GetBySeatId(1), 3, true);

        Assert.Contains("2 复活！HP恢复至10", Log);
        Assert.Equal(10, NetworkPlayer.GetBySeatId(2).currentHealth.Value);
    }
}
