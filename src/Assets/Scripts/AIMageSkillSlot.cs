// 法师机器人的技能槽
public enum AIMageSkillSlot
{
    /// <summary>
    /// The members take the implicit values 0, 1 and 2, in this order.
    /// </summary>
    FIREBALL,
    LIGHTNING,
    FROST
}
