// 玩家普通攻击的接口
public interface IPlayerAttack
{
    // 开始普通攻击
    void SetAttack(bool isAttacking);
}
