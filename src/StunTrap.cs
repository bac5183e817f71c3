/*
 * Stuns the first player or AI, other than its placer, whose solid collider enters the trap's
 * sphere. Only the server runs this check; it then turns the sphere off and has every client play
 * the sound and destroy the trap after destroyDelay seconds.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StunTrap : NetworkBehaviour
{
    // 陷阱造成眩晕的持续时间
    public float stunDuration;
    // 陷阱触发后延迟销毁的时间
    public float destroyDelay;

    // 陷阱的音效组件
    private AudioSource audioSource;
    // 陷阱的触发范围
    private SphereCollider sphereCollider;
    // 放置陷阱的对象名称
    private string owner;

    // 陷阱预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        sphereCollider = GetComponent<SphereCollider>();
    }

    // 第一个踩到陷阱的敌人被眩晕，只在服务器端执行
    void OnTriggerEnter(Collider other)
    {
        if (!isServer)
            return;

        if (other.isTrigger)
            return;

        if (!other.CompareTag("Player"))
            return;

        // Names are compared, so the placer set through SetOwner is skipped; with no owner set,
        // anyone can trigger the trap.
        if (other.name == owner)
            return;

        PlayerEffect playerEffect = other.GetComponent<PlayerEffect>();
        AIEffect aiEffect = other.GetComponent<AIEffect>();

        if (playerEffect != null)
            playerEffect.SetStun(stunDuration);
        else if (aiEffect != null)
            aiEffect.SetStun(stunDuration);
        else
            return;

        // Turning the sphere off stops further trigger entries, so at most one victim is stunned.
        sphereCollider.enabled = false;
        RpcStunTrap();
    }

    // 设置陷阱的放置者，只在服务器端调用
    public void SetOwner(string name)
    {
        owner = name;
    }

    // 客户端播放陷阱音效并销毁陷阱
    [ClientRpc]
    void RpcStunTrap()
    {
        audioSource.Play();
        Destroy(gameObject, destroyDelay);
    }
}
