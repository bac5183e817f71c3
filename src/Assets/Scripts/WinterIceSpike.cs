/*
 * Throws an ice spike. SetIceSpiking with zero starts the animation. CastIceSpike plays the sound
 * on every instance and, on the local player only, asks the server to spawn an IceSpike. The spike
 * carries its owner's name and moves at attackForce along shootPoint's forward direction.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WinterIceSpike : NetworkBehaviour
{
    public AudioClip iceSpikeSound;     // index = 11
    public GameObject iceSpike;
    public Transform shootPoint;
    public float attackForce;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    // by AudioUsageActivation() in AudioManager.cs
    void CastIceSpike()
    {
        networkAnimator.animator.ResetTrigger("IsSpiking");
        audioSource.clip = iceSpikeSound;
        audioSource.Play();

        // Only the local player's instance sends the Command, so each cast spawns one spike on the
        // server.
        if (isLocalPlayer)
            CmdCastIceSpike();
    }

    [Command]
    void CmdCastIceSpike()
    {
        GameObject goIceSpike = Instantiate(iceSpike, shootPoint.position, shootPoint.rotation) as GameObject;
        IceSpike iceSpikeScript = goIceSpike.GetComponent<IceSpike>();
        Rigidbody rbGoIceSpike = goIceSpike.GetComponent<Rigidbody>();

        iceSpikeScript.SetOwner(transform.name);
        rbGoIceSpike.velocity = attackForce * shootPoint.forward;

        NetworkServer.Spawn(goIceSpike);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsSpiking");
    }

    public void SetIceSpiking(float spikingTm)
    {
        // Only an exact zero starts the animation.
        if (spikingTm == 0)
            Animating();
    }
}
