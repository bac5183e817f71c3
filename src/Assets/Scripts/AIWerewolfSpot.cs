/*
 * Runs as a trigger area under a werewolf AI and, on the server, routes what enters it to the
 * parent's motion or attack component by kind. Skill triggers, coins, crows and Monster-tagged
 * objects are checked in that order on entry, while Player-tagged non-trigger colliders are
 * re-reported every physics step they stay inside.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIWerewolfSpot : NetworkBehaviour
{
    private AIMotion aiMotion;                      // 移動元件
    private AIWerewolfAttack aiWerewolfAttack;      // 一般攻擊元件

    // 啟始
    void Start()
    {
        // Looked up in parents, since the AI components sit on an ancestor of this trigger object.
        aiMotion = GetComponentInParent<AIMotion>();
        aiWerewolfAttack = GetComponentInParent<AIWerewolfAttack>();
    }

    // 當進入範圍時
    // 參數1 碰撞體
    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
            return;

        // 判斷碰撞到技能觸發器時
        if (other.GetComponent<SkillTrigger>() != null)
        {
            aiMotion.SetSkillSpot(other.gameObject);
        }
        // 判斷碰撞到金幣時
        else if (other.GetComponent<Coin>() != null)
        {
            aiMotion.SetGoldSpot(other.gameObject);
        }
        // 判斷碰撞到寵物時
        else if (other.GetComponent<Crow>() != null)
        {
            aiMotion.SetPetSpot(other.gameObject);
        }
        // 判斷碰撞到怪物時
        else if (other.CompareTag("Monster"))
        {
            aiWerewolfAttack.SetSpot(other.gameObject);
        }
    }

    // 當停留於範圍時
    // 參數1 碰撞體
    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        // 判斷不是伺服端時結束程式
        if (!NetworkServer.active)
            return;

        // 判斷是觸發器時
        if (other.isTrigger)
            return;

        // 判斷碰撞到玩家時
        if (other.CompareTag("Player"))
        {
            // Called every physics step while the player remains inside, so the attack spot keeps
            // being refreshed to that player.
            aiWerewolfAttack.SetSpot(other.gameObject);
        }
    }
}
