using UnityEngine;
using UnityEngine.Networking;

// 地图上的技能触发器，机器人巡逻时会前往
public class SkillTrigger : NetworkBehaviour
{
}
