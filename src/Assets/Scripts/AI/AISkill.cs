/*
 * Holds a robot's synced skill slot; a negative slot at server start becomes a random 0, 1 or 2,
 * since the upper bound is exclusive.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AISkill : NetworkBehaviour
{
    // 机器人选择的技能栏位（0、1、2，小于0时开局随机选择）
    [SyncVar]
    public int skillSlot = -1;
    // 机器人身上显示技能的法阵
    public GameObject arcane;

    // 服务器端开局随机选择技能栏位
    public override void OnStartServer()
    {
        if (skillSlot < 0)
        {
            skillSlot = Random.Range(0, 3);
        }
    }

    // 返回机器人选择的技能栏位
    public int GetSkillSlot()
    {
        return skillSlot;
    }

    // 隐藏或显示技能法阵（隐身时隐藏）
    public void HideArcane(bool hide)
    {
        arcane.SetActive(!hide);
    }
}
