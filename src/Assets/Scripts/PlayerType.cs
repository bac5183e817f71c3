// 角色类型，顺序与大厅的角色列表相同
public enum PlayerType
{
    /// <summary>
    /// Values start at 0, so WARRIOR is 0 and ORGE is 15.
    /// </summary>
    WARRIOR,
    WEREWOLF,
    HUNTRESS,
    MAGE,
    WIZARD,
    WINTER,
    DEMON,
    NECROMANCER,
    MUSKETEER,
    ARCHER,
    ASSASSIN,
    ALCHEMIST,
    CULTIST,
    GARGOYLE,
    JOKER,
    ORGE
}
