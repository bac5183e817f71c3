// 共用的枚举集合
public class EnumSet
{
    // 机器人技能槽对应的技能
    public enum AISkillState
    {
        /// <summary>
        /// FIRE_NOVA is 0 and BURNING_PATH is 1; CHANGE is set explicitly to 1.
        /// </summary>
        FIRE_NOVA,
        BURNING_PATH
    }

    // 召唤物被击中时减少的次数
    public enum SummonChange
    {
        CHANGE = 1
    }
}
