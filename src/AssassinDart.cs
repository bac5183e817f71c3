/*
 * Throws the assassin's dart. SetDart starts the throw animation, and that animation's Dart event
 * plays the sound wherever it runs. Only the owning client then sends the command, and the server
 * creates the dart, gives it its velocity and spawns it for everyone.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AssassinDart : NetworkBehaviour
{
    // 投掷飞镖的音效
    public AudioClip assassinDartSound;
    // 飞镖预制体
    public GameObject dartInstance;
    // 飞镖的发射点
    public Transform shootPoint;
    // 飞镖的发射力度
    public float dartForce;

    // 刺客的音源组件
    private AudioSource audioSource;
    // 经由服务器同步的动画组件
    private NetworkAnimator networkAnimator;

    // 玩家预启动
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    // 技能计时为 0 时发动飞镖
    public void SetDart(float dartTm)
    {
        // The test is exact, so only a timer value of exactly zero starts the throw.
        if (dartTm == 0.0f)
        {
            Animating();
        }
    }

    // 触发投掷飞镖动画
    private void Animating()
    {
        networkAnimator.SetTrigger("IsDarting");
    }

    // 动画事件：投掷飞镖
    private void Dart()
    {
        networkAnimator.animator.ResetTrigger("IsDarting");

        audioSource.clip = assassinDartSound;
        audioSource.Play();

        // The animation event runs on every copy of this player, so the command is limited to the
        // owner to give one dart per throw.
        if (isLocalPlayer)
        {
            CmdDart();
        }
    }

    // 请求服务器生成飞镖
    [Command]
    private void CmdDart()
    {
        // The prefab is turned to face opposite shootPoint.forward, while its velocity points
        // along shootPoint.forward.
        GameObject dart = Instantiate(dartInstance, shootPoint.position, Quaternion.LookRotation(-shootPoint.forward)) as GameObject;
        // The dart's owner is recorded as the thrower's object name.
        dart.GetComponent<Dart>().SetOwner(transform.name);
        Rigidbody dartRigidbody = dart.GetComponent<Rigidbody>();
        dartRigidbody.velocity = dartForce * shootPoint.forward;
        NetworkServer.Spawn(dart);
    }
}
