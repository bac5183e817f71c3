/*
 * A Joker's clone mirrors its owner. The owner's side calls SetAttack and SetTurning, and the
 * attack animation's BounceAttack event plays a sound on each instance; on the server it also
 * spawns a BounceBall credited to the owner's name. The server schedules expiry after lifeTime.
 * SetExpired sets isExpired once, tells every client to disable the collider, play the death sound
 * and destroy the object after destroyDelay, and triggers the dying animation. After that, attack
 * and turn requests are ignored.
 */
using UnityEngine;
using UnityEngine.Networking;

public class JokerDuplication : NetworkBehaviour
{
    // 分身攻击的音效
    public AudioClip jokerAttackSound;
    // 分身消失的音效
    public AudioClip duplicationDieSound;
    // 分身发射的弹跳球
    public GameObject bounceBall;
    // 弹跳球的发射点
    public Transform shootPoint;
    // 分身身体的渲染组件，用于设置分身的颜色
    public SkinnedMeshRenderer bodyMeshRenderer;

    // 分身的存在时间
    public float lifeTime;
    // 分身消失后延迟销毁的时间
    public float destroyDelay;

    // 分身的音效组件
    private AudioSource audioSource;
    // 服务器同步的动画组件
    private NetworkAnimator networkAnimator;
    // 分身主人的名称
    private string owner;
    // 分身是否已消失
    private bool isExpired;

    // 分身预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        isExpired = false;

        if (isServer)
        {
            // Only the server schedules the expiry; clients learn of it through
            // RpcJokerDuplicationExpired.
            Invoke("JokerDuplicationLifeOut", lifeTime);
        }
    }

    // 设置主人的名称
    public void SetOwner(string name)
    {
        owner = name;
    }

    // 返回主人的名称
    public string GetOwner()
    {
        return owner;
    }

    // 设置唯一的名称
    public void SetUniqueName(string name)
    {
        RpcSetUniqueName(name);
    }

    // 在所有客户端设置唯一的名称
    [ClientRpc]
    private void RpcSetUniqueName(string name)
    {
        transform.name = name;
    }

    // 设置分身的颜色
    public void SetDuplicateColor(Color color)
    {
        RpcSetDuplicateColor(color);
    }

    // 在所有客户端设置分身的颜色
    [ClientRpc]
    private void RpcSetDuplicateColor(Color color)
    {
        bodyMeshRenderer.material.color = color;
    }

    // 跟随主人攻击
    public void SetAttack()
    {
        if (isExpired)
        {
            return;
        }

        networkAnimator.SetTrigger("IsAttacking");
    }

    // 跟随主人转向，零向量时不转向
    public void SetTurning(Vector3 direction)
    {
        // LookRotation has no defined facing for a zero vector, so a zero direction keeps the
        // current rotation.
        if (isExpired || direction == Vector3.zero)
        {
            return;
        }

        transform.rotation = Quaternion.LookRotation(direction);
    }

    // 攻击动画事件：发射弹跳球
    private void BounceAttack()
    {
        // The trigger is cleared before the expiry check, so a queued attack does not replay even
        // on a dying clone.
        networkAnimator.animator.ResetTrigger("IsAttacking");
        if (isExpired)
        {
            return;
        }

        audioSource.clip = jokerAttackSound;
        audioSource.Play();

        // Sound plays on every instance running the event, but only the server creates the
        // networked ball.
        if (!isServer)
        {
            return;
        }

        // 弹跳球的击杀数算给主人
        GameObject bounceBallInstance = Instantiate(bounceBall, shootPoint.position, shootPoint.rotation) as GameObject;
        bounceBallInstance.GetComponent<BounceBall>().SetBounceBallOwner(owner);
        NetworkServer.Spawn(bounceBallInstance);
    }

    // 分身被击中或存在时间结束时消失
    public void SetExpired()
    {
        if (isExpired)
        {
            return;
        }

        // The flag is set before the RPC, so a second call from either the timer or another caller
        // returns early and does nothing.
        isExpired = true;
        RpcJokerDuplicationExpired();
        networkAnimator.SetTrigger("IsDying");
    }

    // 检查分身是否已消失
    public bool GetExpired()
    {
        return isExpired;
    }

    // 分身消失后关闭碰撞并销毁
    [ClientRpc]
    private void RpcJokerDuplicationExpired()
    {
        GetComponent<CapsuleCollider>().enabled = false;

        if (IsInvoking("JokerDuplicationLifeOut"))
        {
            CancelInvoke("JokerDuplicationLifeOut");
        }

        audioSource.clip = duplicationDieSound;
        audioSource.Play();

        Destroy(gameObject, destroyDelay);
    }

    // 存在时间结束
    private void JokerDuplicationLifeOut()
    {
        SetExpired();
    }
}
