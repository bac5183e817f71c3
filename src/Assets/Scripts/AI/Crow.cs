using UnityEngine;
using UnityEngine.Networking;

// 地图上的宠物乌鸦，机器人巡逻时会前往
public class Crow : NetworkBehaviour
{
}
