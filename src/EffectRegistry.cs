/*
 * Maps card ids to shared effect instances in two dictionaries, one for base effects and one for
 * combo forms. Get and GetCombo fill both tables lazily on their first call and return null for an
 * id with no entry. Each effect object is created once and reused for every play of that id, so
 * effects must keep no per-play state.
 */
using System.Collections.Generic;

/// <summary>
/// 卡牌效果注册表 - 将 cardID 映射到对应的 ICardEffect 实例
/// </summary>
public static class EffectRegistry
{
    /// <summary>
    /// Keyed by card id, with one instance per id shared by all callers.
    /// </summary>
    private static Dictionary<int, ICardEffect> effects = new Dictionary<int, ICardEffect>();
    /// <summary>
    /// Combo table. Its ids may overlap the base table, since the caller chooses which lookup to
    /// use.
    /// </summary>
    private static Dictionary<int, ICardEffect> comboEffects = new Dictionary<int, ICardEffect>();
    private static bool initialized = false;

    /// <summary>
    /// 确保所有效果已注册
    /// </summary>
    public static void EnsureInitialized()
    {
        if (initialized) return;
        // The flag is set before registering, so a nested Get during registration returns whatever
        // is filled so far instead of recursing. If a constructor throws partway, later calls do
        // not retry.
        initialized = true;

        // 基础效果
        Register(1, new NormalPunchEffect());
        Register(2, new FireballEffect());
        Register(3, new LightSnowEffect());
        Register(4, new RasenganEffect());
        Register(5, new SamsaraRealmEffect());
        Register(6, new ThunderTribulationEffect());
        Register(7, new PassengerEffect());
        Register(8, new InstantKillEffect());
        Register(9, new ReturnToHeavenEffect());
        Register(10, new DoubleBladeSlashEffect());
        Register(11, new MagicTomeFinaleEffect());
        Register(12, new MorningPeacockEffect());
        Register(13, new TsunamiEffect());
        Register(14, new ImmortalGuideEffect());
        Register(15, new RequiemEffect());
        Register(16, new TrueThousandHandsEffect());
        Register(17, new FlyingThunderGodEffect());
        Register(18, new RouDanCongJiEffect());
        Register(19, new YuHuBingEffect());
        Register(20, new NiTouCheEffect());
        Register(21, new YanLvPuDiEffect());
        Register(22, new ShadowScytheEffect());
        Register(23, new YingHuangEffect());
        Register(24, new SetbackClarityEffect());
        Register(25, new WuDingEffect());
        Register(26, new GiantSwordEffect());
        Register(27, new SeriousPunchEffect());
        Register(28, new FearlessChargeEffect());
        Register(29, new TrojanHorseEffect());
        Register(30, new WarStompEffect());
        Register(31, new TwinBornEffect());
        Register(32, new NocturneEffect());
        Register(33, new DoubleLightEffect());
        Register(34, new HolyLanceEffect());
        Register(35, new EnergyDumpEffect());
        Register(36, new SeizeTheFutureEffect());
        Register(37, new WarGodBodyEffect());

        Register(38, new ConfuseEffect());
        Register(39, new LuBenWeiEchoEffect());
        Register(40, new DutifulSonEffect());

        Register(41, new NullifyEffect());

        Register(42, new ShenTouGuiLianEffect());

        Register(43, new KeXueZhanFuEffect());
        Register(44, new CuiCuiShaEffect());
        Register(45, new BaMenDunJiaDuMenEffect());

        Register(46, new ALaDingShenDengEffect());

        Register(47, new ShiXiangGuiDeBanJiaEffect());

        Register(48, new PingXingYuZhouEffect());
        Register(49, new HuiFuShuShiChongLaiRenShengEffect());
        Register(50, new TaiYangHeiZiEffect());

        Register(51, new BaiGuiYeXingEffect());
        Register(52, new ReviveAllyEffect());
        Register(53, new MoNvChaHuiEffect());

        Register(54, new ShengZhangSuEffect());

        Register(55, new JingJiZhiJiaEffect());

        Register(56, new TianZhaoEffect());

        Register(57, new BieTianShenEffect());

        Register(58, new QianZhiHeEffect());
        Register(59, new ZuiHouDeQingYuEffect());
        Register(61, new ChengFengJueDiEffect());
        Register(62, new ShiGuiFengJinEffect());
        Register(63, new NvShenZhiLeiEffect());

        Register(64, new ZhiShouZheTianEffect());
        Register(65, new SiBiDuoEffect());
        Register(66, new KuangFengZhiLiEffect());
        Register(67, new ShuangSeQiuMiMaEffect());
        Register(68, new ReZeroEffect());
        Register(69, new YangLingShengXiEffect());
        Register(73, new DeliciousFoodEffect());
        Register(74, new NvYaoMianShaEffect());
        Register(75, new FengEffect());
        Register(76, new CeHuaZhiZiEffect());
        Register(77, new ShengJiaRanDeJiuShuEffect());
        Register(78, new JiuShuEffect());
        Register(79, new XuZuoNengHuEffect());
        Register(80, new BuXiuEffect());
        Register(81, new FuBaiYaoShuiEffect());
        Register(82, new YingHuaEffect());
        Register(83, new NvShenYuanEffect());
        Register(84, new YongGanNiuNiuEffect());
        Register(85, new QingWuChengShuangEffect());
        Register(86, new HealingEffect());
        Register(87, new XianDanEffect());

        // combo
        RegisterCombo(4, new ComboRasenganEffect());
        // Only ids 4 and 10 have combo forms; GetCombo returns null for every other id.
        RegisterCombo(10, new ComboDoubleBladeSlashEffect());
    }

    /// <summary>
    /// 注册基础效果
    /// </summary>
    public static void Register(int cardID, ICardEffect effect)
    {
        // The indexer overwrites, so registering an id twice keeps the later effect without an
        // error. A Register call made after initialization replaces the built-in effect, but one
        // made before the first Get is overwritten when the built-in table loads.
        effects[cardID] = effect;
    }

    /// <summary>
    /// 注册combo效果（满足前置卡牌时触发）
    /// </summary>
    public static void RegisterCombo(int cardID, ICardEffect effect)
    {
        // Follows the same overwrite rule as Register, for the combo table.
        comboEffects[cardID] = effect;
    }

    public static ICardEffect Get(int cardID)
    {
        EnsureInitialized();
        // An unknown id gives null rather than an exception, because TryGetValue leaves the out
        // value at its default.
        effects.TryGetValue(cardID, out ICardEffect effect);
        return effect;
    }

    public static ICardEffect GetCombo(int cardID)
    {
        EnsureInitialized();
        // Gives the same null for an unknown id as Get, using the combo table.
        comboEffects.TryGetValue(cardID, out ICardEffect effect);
        return effect;
    }
}
