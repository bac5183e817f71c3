// 女猎手机器人的技能槽
public enum AISkillSlot
{
    /// <summary>
    /// The members take the implicit values 0, 1 and 2, in this order.
    /// </summary>
    Plant,
    Wolf,
    Bear
}
