/*
 * Carries a robot's name and color as synced values: AddPreAINameAndColor sets them before
 * spawning, and PreStartClient applies the name and the renderer color on each end.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AISetup : NetworkBehaviour
{
    // 显示机器人颜色的渲染器
    public Renderer colorRenderer;

    // 机器人的名称
    [SyncVar]
    string aiName;
    // 机器人的颜色
    [SyncVar]
    Color aiColor;

    // 机器人预启动，各端设置名称和颜色
    public override void PreStartClient()
    {
        transform.name = aiName;
        colorRenderer.material.color = aiColor;
    }

    // 生成前设置机器人的名称和颜色（投射物和计分用名称找到机器人）
    public void AddPreAINameAndColor(string preName, Color preColor)
    {
        aiName = preName;
        aiColor = preColor;
        transform.name = preName;
    }

    // 返回机器人的颜色
    public Color GetAIColor()
    {
        return aiColor;
    }
}
