/*
 * Keeps a player's kill and gold counts in SyncVars; AddKill and AddGold change them on the
 * server, and the values are synced to clients.
 */
using UnityEngine;
using UnityEngine.Networking;


public class PlayerScore : NetworkBehaviour
{
    // 玩家的击杀数
    [SyncVar]
    int kills;
    // 玩家的金币数
    [SyncVar]
    int gold;

    // 玩家预启动
    public override void PreStartClient()
    {
        // 玩家击杀数初始化
        kills = 0;
        // 玩家金币数初始化
        gold = 0;
    }

    // 服务器端增加一次击杀
    public void AddKill()
    {
        kills += 1;
    }

    // 服务器端增加金币
    public void AddGold(int amount)
    {
        gold += amount;
    }
}
