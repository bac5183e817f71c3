/*
 * Feeds what the necromancer robot's detection volume finds to components on its parent, on the
 * server only. Pickups and pets that enter go to the motion component as patrol goals, and
 * entering monsters become attack targets. Players become targets while their solid collider stays
 * inside.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AINecromancerSpot : NetworkBehaviour
{
    // AI 移动组件（父物体上）
    AIMotion aiMotion;
    // AI 死灵法师攻击组件（父物体上）
    AINecromancerAttack aiNecromancerAttack;

    // 获取父物体上的组件
    void Start()
    {
        aiMotion = GetComponentInParent<AIMotion>();
        aiNecromancerAttack = GetComponentInParent<AINecromancerAttack>();
    }

    // 进入侦察范围：技能点、金币、宠物交给 AIMotion，怪物交给 AINecromancerAttack
    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        // Nothing filters out trigger colliders on entry, so trigger-only pickups are still found.
        // The first matching check wins, so an object with a SkillTrigger is never treated as a
        // coin, pet or monster.
        if (other.GetComponent<SkillTrigger>() != null)
            aiMotion.SetSkillSpot(other.gameObject);
        else if (other.GetComponent<Coin>() != null)
            aiMotion.SetGoldSpot(other.gameObject);
        else if (other.GetComponent<Crow>() != null)
            aiMotion.SetPetSpot(other.gameObject);
        else if (other.CompareTag("Monster"))
            aiNecromancerAttack.SetSpot(other.gameObject);
    }

    // 停留在侦察范围内的玩家成为目标
    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        // Player trigger volumes are ignored, and the player's solid collider re-reports the
        // target every physics step it stays inside.
        if (other.isTrigger)
            return;

        if (other.CompareTag("Player"))
            aiNecromancerAttack.SetSpot(other.gameObject);
    }
}
