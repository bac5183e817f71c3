using UnityEngine;
using UnityEngine.Networking;

// 地图上的技能触发器，机器人拾取后随机获得一个技能栏位
public class SkillTrigger : NetworkBehaviour
{
    // 服务器端检测机器人拾取
    void OnTriggerEnter(Collider other)
    {
        if (!isServer)
        {
            return;
        }

        if (other.isTrigger)
        {
            return;
        }

        AISkill aiSkill = other.GetComponent<AISkill>();
        if (aiSkill == null)
        {
            return;
        }

        aiSkill.SetSkillSlot(Random.Range(0, 3));
        Destroy(gameObject);
    }
}
