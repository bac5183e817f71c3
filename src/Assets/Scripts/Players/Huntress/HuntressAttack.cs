/*
 * Drives the Huntress basic attack. SetAttack(true) sets the networked attack trigger, and the
 * animation's HuntressShoot event plays the shot sound on each instance. Only the local player's
 * instance asks the server to spawn an arrow owned by this player's object name.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HuntressAttack : NetworkBehaviour
{
    // 女猎手普通攻击的音效
    public AudioClip huntressAttackSound;
    // 射出的箭矢预制体
    public GameObject arrowInstance;
    // 箭矢的发射点
    public Transform shootPoint;
    // 箭矢的发射力度
    public float attackForce;

    // 女猎手的音源组件
    private AudioSource audioSource;
    // 经由服务器同步的动画组件
    private NetworkAnimator networkAnimator;

    // 玩家预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    // 动画事件：射箭
    private void HuntressShoot()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = huntressAttackSound;
        audioSource.Play();

        // Every instance runs the animation event, so gating on the local player sends one Command
        // per shot.
        if (isLocalPlayer)
        {
            CmdHuntressShoot();
        }
    }

    // 请求服务器生成箭矢
    [Command]
    private void CmdHuntressShoot()
    {
        GameObject arrowObject = Instantiate(arrowInstance, shootPoint.position, Quaternion.LookRotation(shootPoint.right)) as GameObject;
        arrowObject.GetComponent<Arrow>().SetOwner(transform.name);
        Rigidbody arrowBody = arrowObject.GetComponent<Rigidbody>();
        // The arrow moves along shootPoint.forward at a speed of attackForce units per second.
        arrowBody.velocity = attackForce * shootPoint.forward;

        NetworkServer.Spawn(arrowObject);
    }

    // 触发普通攻击动画
    private void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    // 设置普通攻击
    public void SetAttack(bool isAttacking)
    {
        if (isAttacking)
        {
            Animating();
        }
    }
}
