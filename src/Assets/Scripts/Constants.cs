// 共用的常量
public static class Constants
{
    // 技能槽 0
    public const int SKILL_SLOT_ZERO = 0;
    // 技能槽 1
    public const int SKILL_SLOT_ONE = 1;
    // 技能槽 2
    public const int SKILL_SLOT_TWO = 2;
}
