/*
 * Runs a channelled cone of frost in front of the mage while the controller keeps its timer at
 * zero. SetFrost reacts to on and off edges. On start it has the server show the effect, repeats
 * CheckFrostTargets after frostActiveDelay every frostDamageRate seconds, and schedules
 * SetFrostEnd after the particle duration. Ending cancels the repeat and has the server hide the
 * effect. Each check collects up to ten names in the cone locally, and the server re-checks them
 * before freezing, damaging or expiring them and broadcasting the effect state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class MageFrost : NetworkBehaviour
{
    public ParticleSystem frostEffect;              //フロストエフェクト
    public float frostRadius;                       //フロスト効果範囲
    public float frostAngle;                        //フロスト効果角度
    public float frostDamageRate;                   //フロスト効果間隔
    public float frostActiveDelay;                  //フロスト効果が有効になるまでの時間
    public float frozenDuration;                    //フロスト効果範囲の持続時間
    public float frozenBasicMoveRate;               //フロスト効果範囲の移動速度
    public int frostDamage;                         //フロストダメージ

    private GameObject frostTargetServer;           //フロスト効果範囲（サーバー側）
    private AudioSource audioSourceFrost;           //フロスト用の再生機
    private Animator animator;

    private bool isFrosting;

    private static int kCmdCmdFrostTargets;
    private static int kRpcRpcFrostTargets;

    public override void PreStartClient()
    {
        audioSourceFrost = frostEffect.GetComponent<AudioSource>();
        animator = GetComponent<Animator>();
        isFrosting = false;
    }

    void Animating()
    {
        animator.SetBool("IsFrosting", isFrosting);
    }

    public void SetFrost(float frostTm)
    {
        // Zero means the controller still holds the frost this frame; any other value means the
        // hold ended.
        bool isFrostOn = frostTm == 0 ? true : false;
        if (!isFrosting && isFrostOn)
        {
            //フロスト範囲を更新
            if (!IsInvoking("CheckFrostTargets"))
            {
                // An empty name list damages nobody and only makes the server broadcast the effect
                // on.
                CallCmdFrostTargets(new string[] { }, true);
                //フロストが有効になるまでの時間、毎々フロスト間隔の時に範囲の更新
                InvokeRepeating("CheckFrostTargets", frostActiveDelay, frostDamageRate);
                if (IsInvoking("SetFrostEnd")) { CancelInvoke("SetFrostEnd"); }
                // Replacing the pending end keeps an earlier schedule from cutting this cast
                // short. After frostEffect.duration the checks stop even if the hold goes on, and
                // because isFrosting stays true, a new cast needs the hold to end first.
                Invoke("SetFrostEnd", frostEffect.duration);
            }
        }
        else if (isFrosting && !isFrostOn)
        {
            //誤ってキャンセルした時の処置
            if (IsInvoking("SetFrostEnd")) { CancelInvoke("SetFrostEnd"); }
            // Cancelling the scheduled end first keeps it from firing later against a new cast.
            SetFrostEnd();
        }
        isFrosting = isFrostOn;
        Animating();
    }


    //フロスト範囲を消えたら、トリガを切断
    //それともサーバからの切断
    void SetFrostEnd()
    {
        // Acting only while checks are scheduled reduces repeated calls, from the timer and from
        // the hold ending, to one off command.
        if (IsInvoking("CheckFrostTargets"))
        {
            CancelInvoke("CheckFrostTargets");
            CallCmdFrostTargets(new string[] { }, false);
        }
    }

    //フロスト範囲のターゲットをゲット
    void CheckFrostTargets()
    {
        int targetCount = 0;
        // Targets beyond the tenth are dropped, and the rest are copied into an exactly sized
        // array for the command.
        string[] foundNames = new string[10];

        Collider[] targets = Physics.OverlapSphere(transform.position, frostRadius);
        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].gameObject != gameObject)
            {
                if (targets[i].CompareTag("Player") || targets[i].GetComponent<PlantGuard>() != null || targets[i].GetComponent<WolfGuard>() != null || targets[i].GetComponent<BearGuard>() != null)
                {
                    Vector3 dir = targets[i].transform.position - transform.position;
                    float angle = Vector3.Angle(transform.forward, dir);
                    // The cone is frostAngle wide around transform.forward: with 90 degrees, a
                    // target 30 degrees off is kept and one 50 degrees off is not.
                    if (angle < (frostAngle / 2) && targetCount < foundNames.Length)
                    {
                        foundNames[targetCount] = targets[i].name;
                        targetCount++;
                    }
                }
            }
        }

        string[] targetsName = new string[targetCount];
        for (int i = 0; i < targetCount; i++) { targetsName[i] = foundNames[i]; }
        CallCmdFrostTargets(targetsName, true);
    }


    //サーバ側にフロスト範囲エフェクトを表示する情報を送信
    [Command]
    void CmdFrostTargets(string[] names, bool isEnable)
    {
        // The server rebuilds its own overlap and cone test, so a name sent by the client is only
        // hit if it is in range from the server's view of this mage.
        Collider[] inRange = Physics.OverlapSphere(transform.position, frostRadius);
        List<GameObject> frostedTargets = new List<GameObject>();
        // The cap of ten and the Contains check stop one command from hitting a target twice or
        // hitting more than ten.
        for (int i = 0; i < names.Length && frostedTargets.Count < 10; i++)
        {
            if (names[i] == string.Empty) {
                return;
            }

            GameObject target = GameObject.Find(names[i]);
            if (target != null && !frostedTargets.Contains(target) && IsFrostTarget(target, inRange))
            {
                frostedTargets.Add(target);
                PlayerEffect effect = target.GetComponent<PlayerEffect>();
                AIEffect aiEffect = target.GetComponent<AIEffect>();
                if (effect != null) { effect.SetFrozen(frozenDuration, frozenBasicMoveRate); }
                else { aiEffect.SetFrozen(frozenDuration, frozenBasicMoveRate); }
                PlayerHealth health = target.GetComponent<PlayerHealth>();
                AIHealth aiHealth = target.GetComponent<AIHealth>();
                // Damage starts at frostDamage and is replaced by the evolve component's result
                // when the target has one.
                int finalDamage = frostDamage;
                GargoyleEvolve gargoyleEvolve = target.GetComponent<GargoyleEvolve>();
                AIGargoyleEvolve aiGargoyleEvolve = target.GetComponent<AIGargoyleEvolve>();
                if (gargoyleEvolve != null)
                {
                    finalDamage = gargoyleEvolve.CheckGetEvolveDamage(false, frostDamage);
                }
                else if (aiGargoyleEvolve != null)
                {
                    finalDamage = aiGargoyleEvolve.CheckGetEvolveDamage(false, frostDamage);
                }
                // A TakeDamage result of true credits this player with a kill; guard expiry is
                // only reached when neither health branch reported one.
                if (health != null && health.TakeDamage(finalDamage)) { GetComponent<PlayerScore>().AddKill(); }
                else if (aiHealth != null && aiHealth.TakeDamage(finalDamage)) { GetComponent<PlayerScore>().AddKill(); }
                else if (target.GetComponent<PlantGuard>() != null)
                {
                    target.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                }
                else if (target.GetComponent<WolfGuard>() != null)
                {
                    target.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                }
                else if (target.GetComponent<BearGuard>() != null)
                {
                    target.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                }
            }
        }
        // After the targets are handled, clients are told whether to show the effect.
        CallRpcFrostTargets(isEnable);
    }

    //サーバ側でターゲットがフロスト範囲内にいるかを確認
    private bool IsFrostTarget(GameObject target, Collider[] inRange)
    {
        if (target == gameObject) { return false; }
        if (!(target.CompareTag("Player") || target.GetComponent<PlantGuard>() != null || target.GetComponent<WolfGuard>() != null || target.GetComponent<BearGuard>() != null)) { return false; }
        Vector3 dir = target.transform.position - transform.position;
        // An angle of exactly half of frostAngle fails here, matching the strict check on the
        // client.
        if (Vector3.Angle(transform.forward, dir) >= (frostAngle / 2)) { return false; }
        for (int i = 0; i < inRange.Length; i++)
        {
            if (inRange[i].gameObject == target) { return true; }
        }
        return false;
    }

    //クライアントにフロスト範囲エフェクトを表示する情報を送信
    [ClientRpc]
    void RpcFrostTargets(bool isEnable)
    {
        if (isEnable)
        {
            // The sound only starts when silent, so the enable broadcast sent by each check does
            // not restart it.
            frostEffect.Play();
            if (!audioSourceFrost.isPlaying) { audioSourceFrost.Play(); }
        }
        else
        {
            // Disabling stops the sound only while the particles are still playing.
            if (frostEffect.isPlaying)
            {
                frostEffect.Stop();
                if (audioSourceFrost.isPlaying) { audioSourceFrost.Stop(); }
            }
        }
    }

    //PlayerEffectスクリプトで使われている、フロストキャンセル
    public void ClearFrosting()
    {
        // Clearing isFrosting first lets the next zero timer start a fresh cast; the off command
        // and animator update happen only when checks were scheduled.
        isFrosting = false;
        if (IsInvoking("CheckFrostTargets"))
        {
            CancelInvoke("CheckFrostTargets");
            CallCmdFrostTargets(new string[] { }, false);
            Animating();
        }
    }

    #region "UNETWORK [NEW] META - Please do not remove"

    void UNetVersion()
    {
    }

    protected static void InvokeCmdCmdFrostTargets(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdFrostTargets called on client.");
            return;
        }
        ((MageFrost)obj).CmdFrostTargets(Unity.GeneratedNetworkCode._ReadArrayString_None(reader), reader.ReadBoolean());
    }

    public void CallCmdFrostTargets(string[] names, bool isEnable)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdFrostTargets called on server.");
            return;
        }

        if (isServer)
        {
            CmdFrostTargets(names, isEnable);
            return;
        }

        // On a host the command runs in place; otherwise names and then isEnable are written after
        // the header in the order InvokeCmdCmdFrostTargets reads them.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdFrostTargets);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        Unity.GeneratedNetworkCode._WriteArrayString_None(networkWriter, names);
        networkWriter.Write(isEnable);
        SendCommandInternal(networkWriter, 0, "CmdFrostTargets");
    }

    protected static void InvokeRpcRpcFrostTargets(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcFrostTargets called on server.");
            return;
        }
        ((MageFrost)obj).RpcFrostTargets(reader.ReadBoolean());
    }

    public void CallRpcFrostTargets(bool isEnable)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcFrostTargets called on client.");
            return;
        }
        // Only the server may broadcast; the flag is written after the header and read back by
        // InvokeRpcRpcFrostTargets on each client.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)MsgType.Rpc);
        networkWriter.WritePackedUInt32((uint)kRpcRpcFrostTargets);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(isEnable);
        SendRPCInternal(networkWriter, 0, "RpcFrostTargets");
    }

    static MageFrost()
    {
        // Each id is registered with its invoke method, so incoming messages carrying it are
        // dispatched there.
        kCmdCmdFrostTargets = -1530705328;
        RegisterCommandDelegate(typeof(MageFrost), kCmdCmdFrostTargets, new CmdDelegate(InvokeCmdCmdFrostTargets));
        kRpcRpcFrostTargets = -1447273178;
        RegisterRpcDelegate(typeof(MageFrost), kRpcRpcFrostTargets, new CmdDelegate(InvokeRpcRpcFrostTargets));
        NetworkCRC.RegisterBehaviour("MageFrost", 0);
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // Returning false reports that nothing was written, so this behaviour synchronizes no
        // per-object state.
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }

    #endregion

}
