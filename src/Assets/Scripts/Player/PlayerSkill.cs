/*
 * Keeps the player's chosen skill slot, the cooldown overlay fill and the arcane marker's
 * visibility.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class PlayerSkill : NetworkBehaviour
{
    // 玩家选择的技能栏位(0、1、2)
    public int skillSlot;
    // 技能冷却效果的图片
    public Image skillCoolDownImage;
    // 玩家身上的奥术标记
    public GameObject arcane;

    // 技能冷却的比例(0为刚释放，1为冷却完毕)
    float skillCoolDownScale;

    // 玩家预启动
    public override void PreStartClient()
    {
        // 技能冷却比例初始化
        skillCoolDownScale = 1;
    }

    // 返回玩家选择的技能栏位
    public int GetSkillSlot()
    {
        return skillSlot;
    }

    // 设置技能冷却效果
    public void SetSkillCoolDownEffect(float skillTimer, float skillInterval)
    {
        // Example: 1.5 of 6 seconds gives a scale of 0.25 and a fill of 0.75; a timer past the
        // interval clamps to 1, which empties the overlay.
        skillCoolDownScale = Mathf.Clamp01(skillTimer / skillInterval);
        skillCoolDownImage.fillAmount = 1 - skillCoolDownScale;
    }

    // 隐藏或显示玩家的奥术标记
    public void HideArcane(bool hide)
    {
        arcane.SetActive(!hide);
    }
}
