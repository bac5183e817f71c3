/*
 * Drives the quake totem skill. SetQuakeTotem starts the summon animation when the skill timer is
 * exactly 0, and the QuakeTotem animation event plays the sound on each instance. The local
 * player's instance then has the server spawn a totem at quakeTotemHeight under the cultist, owned
 * by and uniquely named after this player.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CultistQuakeTotem : NetworkBehaviour
{
    // 召唤图腾的音效
    public AudioClip cultistTotemSound;
    // 震地图腾预制体
    public GameObject quakeTotemInstance;
    // 图腾朝向的参考点
    public Transform totemPoint;
    // 图腾生成的高度
    public float quakeTotemHeight;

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

    // 技能计时为 0 时发动震地图腾
    public void SetQuakeTotem(float quakeTotemTm)
    {
        if (quakeTotemTm == 0.0f)
        {
            Animating();
        }
    }

    // 触发召唤震地图腾动画
    void Animating()
    {
        networkAnimator.SetTrigger("IsQuakeToteming");
    }

    // 动画事件：召唤震地图腾
    void QuakeTotem()
    {
        networkAnimator.animator.ResetTrigger("IsQuakeToteming");
        // The attack trigger is cleared too, so an attack requested during the summon does not
        // play afterwards.
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = cultistTotemSound;
        audioSource.Play();

        if (isLocalPlayer)
        {
            CmdSetQuakeTotem();
        }
    }

    // 请求服务器生成震地图腾
    [Command]
    void CmdSetQuakeTotem()
    {
        GameObject totemInstance = Instantiate(quakeTotemInstance, new Vector3(transform.position.x, quakeTotemHeight, transform.position.z), Quaternion.LookRotation(totemPoint.up)) as GameObject;
        totemInstance.GetComponent<QuakeTotem>().SetOwner(transform.name);
        NetworkServer.Spawn(totemInstance);

        // The name is set after Spawn because it travels by ClientRpc to clients that must already
        // have the object. The counter yields the player's name followed by QuakeTotem0,
        // QuakeTotem1 and so on.
        totemInstance.GetComponent<QuakeTotem>().SetUniqueName(transform.name + "QuakeTotem" + order);
        order++;
    }
}
