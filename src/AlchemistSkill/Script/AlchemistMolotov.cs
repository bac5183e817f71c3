/*
 * Throws a networked molotov toward the point chosen on release. SetMolotov, called with a zero
 * timer, fires the network animator trigger and stores the target. Molotov plays the throw sound,
 * and on the local player it sends the stored point to the server. The server then spawns the
 * projectile with a computed launch speed. MolotovBegin and MolotovEnd hide the dagger mesh for
 * 1.4 s.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AlchemistMolotov : NetworkBehaviour
{
    public AudioClip alchemistMolotovSound;
    public GameObject molotovInstance;
    public Transform tossPoint;
    public MeshRenderer daggerMeshRenderer;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;
    Vector3 hitPosition;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        hitPosition = Vector3.zero;
    }

    void Molotov()
    {
        // Resetting the trigger stops a queued trigger from replaying the throw.
        networkAnimator.animator.ResetTrigger("IsMolotoving");
        audioSource.clip = alchemistMolotovSound;
        audioSource.Play();
        if (isLocalPlayer) CmdMolotov(hitPosition);
    }

    void MolotovBegin()
    {
        daggerMeshRenderer.enabled = false;
        // Cancelling first means a repeated begin restarts the full 1.4 s rather than ending
        // early.
        if (IsInvoking("MolotovEnd"))
            CancelInvoke("MolotovEnd");
        Invoke("MolotovEnd", 1.4f);
    }

    void MolotovEnd()
    {
        daggerMeshRenderer.enabled = true;
        if (IsInvoking("MolotovEnd"))
            CancelInvoke("MolotovEnd");
    }

    [Command]
    void CmdMolotov(Vector3 hitPos)
    {
        GameObject molotov = Instantiate(molotovInstance, tossPoint.position, tossPoint.rotation) as GameObject;
        // The owner's object name and the launch speed are set before spawning, so clients receive
        // a configured projectile.
        molotov.GetComponent<Molotov>().SetOwner(transform.name, CalcForce(hitPos));
        NetworkServer.Spawn(molotov);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsMolotoving");
    }

    public void SetMolotov(float molotovTm, Vector3 hitPos)
    {
        if(molotovTm == 0f)
        {
            Animating();
            hitPosition = hitPos;
        }
    }

    float CalcForce(Vector3 hitPos)
    {
        Vector3 distance = hitPos - tossPoint.position;
        distance.y = 0f;

        // Launch speed depends on horizontal distance m and toss height. For example, with m = 10,
        // g = 9.81 and a height of 1.5: 1962 / 18.82 ≈ 104.25, giving a speed of about 10.2.
        float m = distance.magnitude;
        float g = -Physics.gravity.y;
        float speed = Mathf.Sqrt((2f * g * m * m) / (1.732f * m + tossPoint.position.y));

        return speed;
    }
}
