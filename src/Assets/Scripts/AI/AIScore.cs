/*
 * Keeps a bot's kill and gold counts as SyncVars, so values changed on the server reach every
 * client.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIScore : NetworkBehaviour
{
    // 机器人的击杀数
    [SyncVar]
    int kills;
    // 机器人拥有的金币
    [SyncVar]
    int gold;

    // 增加一次击杀
    public void AddKill()
    {
        kills++;
    }

    // 增加拾取的金币
    public void AddGold(int amount)
    {
        gold += amount;
    }
}
