/*
 * Maps skill names to shared effect instances and is filled lazily on the first Get. Each name has
 * one instance, reused for every cast, so any field on an effect is shared by all casters. Get
 * returns null for a name that was never registered.
 */
using System.Collections.Generic;

public static class SkillEffectRegistry
{
    private static Dictionary<string, ISkillEffect> effects = new();
    private static bool initialized = false;

    public static void EnsureInitialized()
    {
        if (initialized) return;
        // The flag is set before registering, so a re-entrant call during the registrations below
        // returns at once instead of running them again.
        initialized = true;

        // 葬天帝
        Register("领域展开", new DomainExpansionEffect());
        Register("QQ空间", new QQSpaceEffect());
        Register("书法", new CalligraphyEffect());
        Register("通宵", new AllNightEffect());
        Register("通宵后的悔恨", new AllNightRegretEffect());
        Register("休眠", new SleepEffect());

        // 五秒真华人
        Register("二次元教主", new OtakuPopeEffect());

        // 铁血战士
        Register("刀客塔", new RhodesTowerEffect());
        Register("燃尽了", new BurnedOutEffect());

        // 桃花
        Register("桃花年年开", new PeachBlossomEffect());
        Register("那里根本没有桃花", new NoPeachesEffect());
        Register("我爱桃花", new LovePeachEffect());

        // 玉黄大帝
        Register("真龙出世", new ZhenLongChuShiEffect());
        Register("天罡", new TianGangEffect());
        Register("影役", new YingYiEffect());
        Register("见影", new JianYingEffect());
        Register("影灭", new YingMieEffect());

        // 因陀罗
        Register("雷电之神", new LeiDianZhiShenEffect());

        // 桃花（被动）
        Register("十里桃花", new ShiLiTaoHuaEffect());
        Register("落英缤纷", new LuoYingBinFenPassive(null));

        // 黄止水
        Register("断骨", new BoneBreakEffect());
        Register("肩炮", new ShoulderCannonEffect());
    }

    public static void Register(string skillName, ISkillEffect effect)
    {
        // Indexing overwrites, so a later registration under the same name wins. A Register made
        // before the first Get is replaced if the built-in list uses that name.
        effects[skillName] = effect;
    }

    public static ISkillEffect Get(string skillName)
    {
        EnsureInitialized();
        effects.TryGetValue(skillName, out var effect);
        return effect;
    }
}
