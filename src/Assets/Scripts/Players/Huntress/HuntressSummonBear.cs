/*
 * Summons a bear for the Huntress. When HuntressController passes a skillTimer of exactly 0, this
 * sets a networked animation trigger. When the summoning animation then calls SummonBear, the
 * sound plays and the owning client asks the server to spawn the bear. The server names each bear
 * after the player plus a counter.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class HuntressSummonBear : NetworkBehaviour
{
    public AudioClip huntressSummonSound;               // スキル発動時の音
    public GameObject bearInstance;                     // 生成する分身クマのオブジェクト

    private AudioSource audioSource;                    // ユニットの音
    private NetworkAnimator networkAnimator;            // サーバー経由のアニメーション

    int order = 0;


    // Awake
    public override void PreStartClient()
    {
        audioSource             = GetComponent<AudioSource>();
        networkAnimator         = GetComponent<NetworkAnimator>();

        order = 0;
    }


    public void SetSummonBear(float summonBearTm)
    {
        // An exact comparison works because the controller assigns a literal 0, and every later
        // frame adds deltaTime to it.
        if (summonBearTm == 0.0f)
        {
            Animating();
        }
    }
    
    void Animating()
    {
        networkAnimator.SetTrigger("IsBearSummoning");      // スキル発動アニメーション
    }


    // スキル発動時のアニメーション終了に追加したイベントArrow
    void SummonBear()
    {
        // Both triggers are reset so a queued summon or attack trigger does not replay once this
        // animation ends.
        networkAnimator.animator.ResetTrigger("IsBearSummoning");
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = huntressSummonSound;             // スキル発動時の音
        audioSource.Play();                                 // 再生

        // The animation runs on every client's copy, so every client hears the sound, but only the
        // owner sends the command. That gives one spawn per summon.
        if(isLocalPlayer)
        {
            CmdSetSummonBear();                               // サーバーに発動依頼
        }
    }


    // サーバーに発動依頼
    [Command] void CmdSetSummonBear()
    {
        GameObject instance = Instantiate(bearInstance, transform.position, transform.rotation) as GameObject;
        instance.GetComponent<BearGuard>().SetOwner(transform.name);
        NetworkServer.Spawn(instance);      // 生成をサーバーに通達

        // The counter belongs to the server-side object that runs the command. A player object
        // named P gets PBearGuard0, then PBearGuard1.
        instance.GetComponent<BearGuard>().SetUniqueName(transform.name + "BearGuard" + order.ToString());
        order++;
    }
}
