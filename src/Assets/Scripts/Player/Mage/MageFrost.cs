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
        bool tmp = frostTm == 0 ? true : false;
        if (!isFrosting && tmp)
        {
            //フロスト範囲を更新
            if (!IsInvoking("CheckFrostTargets"))
            {
                CallCmdFrostTargets(new string[] { }, true);
                //フロストが有効になるまでの時間、毎々フロスト間隔の時に範囲の更新
                InvokeRepeating("CheckFrostTargets", frostActiveDelay, frostDamageRate);
                if (IsInvoking("SetFrostEnd")) { CancelInvoke("SetFrostEnd"); }
                Invoke("SetFrostEnd", frostEffect.duration);
            }
        }
        else if (isFrosting && !tmp)
        {
            //誤ってキャンセルした時の処置
            if (IsInvoking("SetFrostEnd")) { CancelInvoke("SetFrostEnd"); }
            SetFrostEnd();
        }
        isFrosting = tmp;
        Animating();
    }


    //フロスト範囲を消えたら、トリガを切断
    //それともサーバからの切断
    void SetFrostEnd()
    {
        if (IsInvoking("CheckFrostTargets"))
        {
            CancelInvoke("CheckFrostTargets");
            CallCmdFrostTargets(new string[] { }, false);
        }
    }

    //フロスト範囲のターゲットをゲット
    void CheckFrostTargets()
    {
        int num = 0;
        string[] getName = new string[10];

        Collider[] targets = Physics.OverlapSphere(transform.position, frostRadius);
        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].gameObject != gameObject)
            {
                if (targets[i].CompareTag("Player") || targets[i].GetComponent<PlantGuard>() != null || targets[i].GetComponent<WolfGuard>() != null || targets[i].GetComponent<BearGuard>() != null)
                {
                    Vector3 dir = targets[i].transform.position - transform.position;
                    float angle = Vector3.Angle(transform.forward, dir);
                    if (angle < (frostAngle / 2) && num < getName.Length)
                    {
                        getName[num] = targets[i].name;
                        num++;
                    }
                }
            }
        }

        string[] targetsName = new string[num];
        for (int i = 0; i < num; i++) { targetsName[i] = getName[i]; }
        CallCmdFrostTargets(targetsName, true);
    }


    //サーバ側にフロスト範囲エフェクトを表示する情報を送信
    [Command]
    void CmdFrostTargets(string[] names, bool isEnable)
    {
        Collider[] inRange = Physics.OverlapSphere(transform.position, frostRadius);
        List<GameObject> frostedTargets = new List<GameObject>();
        for (int i = 0; i < names.Length && frostedTargets.Count < 10; i++)
        {
            if (names[i] == string.Empty) {
                return;
            }

            GameObject temp = GameObject.Find(names[i]);
            if (temp != null && !frostedTargets.Contains(temp) && IsFrostTarget(temp, inRange))
            {
                frostedTargets.Add(temp);
                PlayerEffect effect = temp.GetComponent<PlayerEffect>();
                AIEffect aiEffect = temp.GetComponent<AIEffect>();
                if (effect != null) { effect.SetFrozen(frozenDuration, frozenBasicMoveRate); }
                else { aiEffect.SetFrozen(frozenDuration, frozenBasicMoveRate); }
                PlayerHealth health = temp.GetComponent<PlayerHealth>();
                AIHealth aiHealth = temp.GetComponent<AIHealth>();
                int finalDamage = frostDamage;
                GargoyleEvolve evo = temp.GetComponent<GargoyleEvolve>();
                AIGargoyleEvolve aiEvo = temp.GetComponent<AIGargoyleEvolve>();
                if (evo != null)
                {
                    finalDamage = evo.CheckGetEvolveDamage(false, frostDamage);
                }
                else if (aiEvo != null)
                {
                    finalDamage = aiEvo.CheckGetEvolveDamage(false, frostDamage);
                }
                if (health != null && health.TakeDamage(finalDamage)) { GetComponent<PlayerScore>().AddKill(); }
                else if (aiHealth != null && aiHealth.TakeDamage(finalDamage)) { GetComponent<PlayerScore>().AddKill(); }
                else if (temp.GetComponent<PlantGuard>() != null)
                {
                    temp.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                }
                else if (temp.GetComponent<WolfGuard>() != null)
                {
                    temp.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                }
                else if (temp.GetComponent<BearGuard>() != null)
                {
                    temp.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
                }
            }
        }
        CallRpcFrostTargets(isEnable);
    }

    //サーバ側でターゲットがフロスト範囲内にいるかを確認
    private bool IsFrostTarget(GameObject target, Collider[] inRange)
    {
        if (target == gameObject) { return false; }
        if (!(target.CompareTag("Player") || target.GetComponent<PlantGuard>() != null || target.GetComponent<WolfGuard>() != null || target.GetComponent<BearGuard>() != null)) { return false; }
        Vector3 dir = target.transform.position - transform.position;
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
            frostEffect.Play();
            if (!audioSourceFrost.isPlaying) { audioSourceFrost.Play(); }
        }
        else
        {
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
        kCmdCmdFrostTargets = -1530705328;
        RegisterCommandDelegate(typeof(MageFrost), kCmdCmdFrostTargets, new CmdDelegate(InvokeCmdCmdFrostTargets));
        kRpcRpcFrostTargets = -1447273178;
        RegisterRpcDelegate(typeof(MageFrost), kRpcRpcFrostTargets, new CmdDelegate(InvokeRpcRpcFrostTargets));
        NetworkCRC.RegisterBehaviour("MageFrost", 0);
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }

    #endregion

}
