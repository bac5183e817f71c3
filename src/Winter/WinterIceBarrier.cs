/*
 * Casts the Winter ice barrier. SetIceBarrier reacts to the controller's zero skill timer by
 * starting the barrier animation and storing the spot at iceBarrierHeight. CastIceBarrier later
 * sends that spot to the server, which spawns the barrier there facing the caster's rotation.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WinterIceBarrier : NetworkBehaviour
{
    public GameObject iceBarrier;
    public float iceBarrierHeight;

    private NetworkAnimator networkAnimator;
    private Vector3 iceBarrierPosition;

    public override void PreStartClient()
    {
        networkAnimator = GetComponent<NetworkAnimator>();
        iceBarrierPosition = Vector3.zero;
    }

    void CastIceBarrier()
    {
        networkAnimator.animator.ResetTrigger("IsBarriering");

        if (isLocalPlayer)
        {
            CmdCastIceBarrier(iceBarrierPosition);
        }
    }

    [Command]
    void CmdCastIceBarrier(Vector3 iceBarrierPos)
    {
        GameObject iceBarrierClone = Instantiate(iceBarrier, iceBarrierPos, transform.rotation) as GameObject;
        IceBarrier iceBarrierScript = iceBarrierClone.GetComponent<IceBarrier>();
        iceBarrierScript.SetOwner(transform.name);
        // The owner name is set before NetworkServer.Spawn, and the rotation is applied to the
        // spawned barrier after it.
        NetworkServer.Spawn(iceBarrierClone);
        iceBarrierScript.SetRotation(transform.rotation);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsBarriering");
    }

    public void SetIceBarrier(float iceBarrierTm, Vector3 iceBarrierPos)
    {
        if (iceBarrierTm == 0)
        {
            Animating();
            iceBarrierPosition = iceBarrierPos;
            iceBarrierPosition.y = iceBarrierHeight;
        }
    }
}
