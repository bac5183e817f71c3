// 机器人的行为状态
public enum AIBehavior
{
    // 巡逻：在地图上走动，前往技能触发器、金币和宠物
    Patrol,
    // 攻击：追击当前目标
    Attack,
    // 施法：正在释放技能
    Cast,
    // 逃跑：远离当前目标
    Flee
}
