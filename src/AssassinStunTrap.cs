/*
 * Places the assassin's stun traps. It uses the same pattern of timer, animation event and owner
 * command as the dart, and the server keeps at most stunTrapMaxNum traps per assassin. The
 * server-side array holds the newest trap at index 0. Placing a new trap removes older traps
 * standing too close, pushes the rest one slot back and destroys the oldest when no slot is free.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AssassinStunTrap : NetworkBehaviour
{
    // 放置眩晕陷阱的音效
    public AudioClip assassinStunTrapSound;
    // 眩晕陷阱预制体
    public GameObject stunTrapInstance;
    // 陷阱之间的最小间距
    public float stunTrapMinApart;
    // 同时存在的陷阱最大数量
    public int stunTrapMaxNum;

    // 刺客的音源组件
    private AudioSource audioSource;
    // 经由服务器同步的动画组件
    private NetworkAnimator networkAnimator;
    // 已放置的陷阱（下标 0 为最新）
    private GameObject[] stunTraps;

    // 玩家预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();

        // The array length fixes how many traps may exist at once. Its contents matter only in the
        // server's copy, where the command runs.
        stunTraps = new GameObject[stunTrapMaxNum];
    }

    // 技能计时为 0 时发动眩晕陷阱
    public void SetStunTrap(float stunTrapTm)
    {
        if (stunTrapTm == 0.0f)
        {
            Animating();
        }
    }

    // 触发放置陷阱动画
    private void Animating()
    {
        networkAnimator.SetTrigger("IsStunTrapping");
    }

    // 动画事件：放置陷阱
    private void StunTrap()
    {
        networkAnimator.animator.ResetTrigger("IsStunTrapping");
        // The attack trigger is cleared too, so a queued attack does not play right after the
        // placement.
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = assassinStunTrapSound;
        audioSource.Play();

        if (isLocalPlayer)
        {
            CmdSetStunTrap();
        }
    }

    // 请求服务器生成陷阱
    [Command]
    private void CmdSetStunTrap()
    {
        // 删除离得太近的陷阱
        for (int i = 0; i < stunTraps.Length; i++)
        {
            if (stunTraps[i] == null)
            {
                continue;
            }

            // Distance is measured flat on the ground. With stunTrapMinApart 2, any trap less than
            // 2 units away in x and z is destroyed.
            Vector3 dir = stunTraps[i].transform.position - transform.position;
            dir.y = 0.0f;

            if (dir.sqrMagnitude < stunTrapMinApart * stunTrapMinApart)
            {
                Destroy(stunTraps[i]);
                stunTraps[i] = null;
            }
        }

        // 空出下标 0
        GameObject shiftedTrap = null;
        // Items are carried back one slot until the first empty slot takes one. With 3 slots, [A,
        // B, null] becomes [null, A, B] and nothing is left over. [A, null, C] becomes [null, A,
        // C], because the shift stops at the gap. [A, B, C] becomes [null, A, B] with C left over.
        for (int j = 0; j < stunTraps.Length; j++)
        {
            if (j == 0 || shiftedTrap != null)
            {
                GameObject trap = stunTraps[j];
                stunTraps[j] = shiftedTrap;
                shiftedTrap = trap;
            }
        }
        // 没有空位时移除最旧的陷阱
        if (shiftedTrap != null)
        {
            // The trap still held after the shift is the one pushed off the end, the oldest, so it
            // is destroyed.
            Destroy(shiftedTrap);
        }

        stunTraps[0] = Instantiate(stunTrapInstance, transform.position, transform.rotation) as GameObject;
        stunTraps[0].GetComponent<StunTrap>().SetOwner(transform.name);
        NetworkServer.Spawn(stunTraps[0]);
    }
}
