/*
 * Turns a zero skill timer into a networked firing animation, then has the server spawn the fire
 * ball. SetFiring sets the IsFiring trigger. CastFireBall clears it, plays the sound and, for the
 * local player, sends a command. The server runs that command to instantiate the fire ball at
 * shootPoint, stamp it with this object's name as owner and spawn it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MageFireBall : NetworkBehaviour
{
    public AudioClip fireBallSound;                //魔法を発動した時のサウンド
    public GameObject fireBall;                    //魔法
    public Transform shootPoint;                   //魔法発射位置

    //キャッシュ用のコンポーネント
    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;

    private static int kCmdCmdCastFireBall;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    void CastFireBall()
    {
        networkAnimator.animator.ResetTrigger("IsFiring");
        //歩行サウンドをファイヤーボールにする
        audioSource.clip = fireBallSound;
        audioSource.Play();

        // Other copies of this player play the sound but do not send the command.
        if (isLocalPlayer) { CallCmdCastFireBall(); }
    }

    [Command]
    void CmdCastFireBall()
    {
        GameObject fireBallObj = Instantiate(fireBall, shootPoint.position, shootPoint.rotation) as GameObject;
        FireBall fireBallScript = fireBallObj.GetComponent<FireBall>();
        fireBallScript.SetOwner(transform.name);
        NetworkServer.Spawn(fireBallObj);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsFiring");
    }

    /// <summary>
    /// Any nonzero timer does nothing, so the trigger fires only in the frame the controller zeroes
    /// it.
    /// </summary>
    public void SetFiring(float firingTm)
    {
        //攻撃モーションができて、ファイヤーボール発射が可能の場合、
        if (firingTm == 0) { Animating(); }
    }

    #region "UNETWORK [NEW] META - Please do not remove"

    void UNetVersion()
    {
    }

    protected static void InvokeCmdCmdCastFireBall(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdCastFireBall called on client.");
            return;
        }
        ((MageFireBall)obj).CmdCastFireBall();
    }

    public void CallCmdCastFireBall()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdCastFireBall called on server.");
            return;
        }

        // On a host the command runs directly without a network message.
        if (isServer)
        {
            CmdCastFireBall();
            return;
        }

        // Writes the message type, this command's registered id and the netId in the order the
        // server reads them, then sends on channel 0.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)MsgType.Command);
        networkWriter.WritePackedUInt32((uint)kCmdCmdCastFireBall);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendCommandInternal(networkWriter, 0, "CmdCastFireBall");
    }

    static MageFireBall()
    {
        // Registering the id lets incoming command messages carrying it reach
        // InvokeCmdCmdCastFireBall.
        kCmdCmdCastFireBall = -1522184549;
        RegisterCommandDelegate(typeof(MageFireBall), kCmdCmdCastFireBall, new CmdDelegate(InvokeCmdCmdCastFireBall));
        NetworkCRC.RegisterBehaviour("MageFireBall", 0);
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
