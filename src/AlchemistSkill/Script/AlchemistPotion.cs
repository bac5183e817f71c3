/*
 * Throws a networked potion toward the released aim point. A zero timer passed to SetPotion fires
 * the IsPotioning trigger and stores the target. Potion then plays the sound and, only on the
 * local player, asks the server to spawn the projectile with a speed from CalcForce. PotionBegin
 * hides the dagger mesh, and PotionEnd shows it again 1.4 s later.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AlchemistPotion : NetworkBehaviour
{
    public AudioClip alchemistPotionSound;
    public GameObject potionInstance;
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

    void Potion()
    {
        // Clearing the trigger keeps a leftover trigger from restarting the animation.
        networkAnimator.animator.ResetTrigger("IsPotioning");
        audioSource.clip = alchemistPotionSound;
        audioSource.Play();
        if (isLocalPlayer) CmdPotion(hitPosition);
    }

    void PotionBegin()
    {
        daggerMeshRenderer.enabled = false;
        // A pending end is cancelled so that each begin gets a fresh 1.4 s.
        if (IsInvoking("PotionEnd"))
            CancelInvoke("PotionEnd");
        Invoke("PotionEnd", 1.4f);
    }

    void PotionEnd()
    {
        daggerMeshRenderer.enabled = true;
        if (IsInvoking("PotionEnd"))
            CancelInvoke("PotionEnd");
    }

    [Command]
    void CmdPotion(Vector3 hitPos)
    {
        GameObject potion = Instantiate(potionInstance, tossPoint.position, tossPoint.rotation) as GameObject;
        // The server builds the potion at the toss point, tags it with this player's name and a
        // launch speed, then spawns it to every client.
        potion.GetComponent<Potion>().SetOwner(transform.name, CalcForce(hitPos));
        NetworkServer.Spawn(potion);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsPotioning");
    }

    public void SetPotion(float potionTm, Vector3 hitPos)
    {
        // Any other timer value is ignored, so the throw starts only on the release frame.
        if(potionTm == 0f)
        {
            Animating();
            hitPosition = hitPos;
        }
    }

    float CalcForce(Vector3 hitPos)
    {
        Vector3 distance = hitPos - tossPoint.position;
        distance.y = 0f;

        float m = distance.magnitude;
        float g = -Physics.gravity.y;
        // For m = 4, g = 9.81 and a height of 1: 313.92 / 7.928 ≈ 39.6, so the speed is about 6.3.
        float speed = Mathf.Sqrt((2f * g * m * m) / (1.732f * m + tossPoint.position.y));

        return speed;
    }
}
