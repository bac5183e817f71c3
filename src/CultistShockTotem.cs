/*
 * Drives the shock totem skill. SetShockTotem starts the summon animation when the skill timer is
 * exactly 0, and the ShockTotem animation event plays the sound on each instance. The local
 * player's instance then has the server spawn a totem at shockTotemHeight under the cultist, owned
 * by and uniquely named after this player.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CultistShockTotem : NetworkBehaviour
{
    // 召唤图腾的音效
    public AudioClip cultistTotemSound;
    // 电击图腾预制体
    public GameObject shockTotemInstance;
    // 图腾朝向的参考点
    public Transform totemPoint;
    // 图腾生成的高度
    public float shockTotemHeight;

    // 邪教徒的音源组件
    private AudioSource audioSource;
    // 经由服务器同步的动画组件
    private NetworkAnimator networkAnimator;

    // 图腾的序号
    private int order;

    // 玩家预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();

        order = 0;
    }

    // 技能计时为 0 时发动电击图腾
    public void SetShockTotem(float shockTotemTm)
    {
        if (shockTotemTm == 0.0f)
        {
            Animating();
        }
    }

    // 触发召唤电击图腾动画
    void Animating()
    {
        networkAnimator.SetTrigger("IsShockToteming");
    }

    // 动画事件：召唤电击图腾
    void ShockTotem()
    {
        networkAnimator.animator.ResetTrigger("IsShockToteming");
        // The attack trigger is cleared too, so an attack requested during the summon does not
        // play afterwards.
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = cultistTotemSound;
        audioSource.Play();

        if (isLocalPlayer)
        {
            CmdSetShockTotem();
        }
    }

    // 请求服务器生成电击图腾
    [Command]
    void CmdSetShockTotem()
    {
        GameObject totemInstance = Instantiate(shockTotemInstance, new Vector3(transform.position.x, shockTotemHeight, transform.position.z), Quaternion.LookRotation(totemPoint.up)) as GameObject;
        totemInstance.GetComponent<ShockTotem>().SetOwner(transform.name);
        NetworkServer.Spawn(totemInstance);

        // The name is set after Spawn because it travels by ClientRpc to clients that must already
        // have the object. The counter yields the player's name followed by ShockTotem0,
        // ShockTotem1 and so on.
        totemInstance.GetComponent<ShockTotem>().SetUniqueName(transform.name + "ShockTotem" + order);
        order++;
    }
}
