/*
 * Places a one-shot trap that, on the server, fires when a non-trigger collider tagged Player
 * other than the owner enters it. It then spawns number WizBall objects from the shoot point set
 * matching that count and gives each the trap's owner so kills credit the caster. It also tells
 * clients to play the sound and destroy the trap after destroyDelay. A trap that never springs
 * removes itself after lifeTime.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WizTrap : NetworkBehaviour
{
    public GameObject wizBallInstance;
    public Transform[] shootPointsAB;
    public Transform[] shootPointsC;
    public Transform[] shootPointsD;
    public Transform[] shootPointsE;
    public float lifeTime;
    public float destroyDelay;

    private AudioSource audioSource;
    private SphereCollider sphereCollider;
    private string owner;
    private int number;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        sphereCollider = GetComponent<SphereCollider>();
        Destroy(gameObject, lifeTime);
    }

    void OnTriggerEnter(Collider other)
    {
        if (!isServer)
            return;

        if (other.isTrigger)
            return;

        if (!other.CompareTag("Player"))
            return;

        if (other.name == owner)
            return;

        // Disabling the collider first keeps a second entry from launching again.
        sphereCollider.enabled = false;
        WizTrapLaunch();
    }

    public void SetOwner(string name, int num)
    {
        owner = name;
        number = num;
        // SetOwner also enables the collider that a launch disables.
        GetComponent<SphereCollider>().enabled = true;
    }

    void WizTrapLaunch()
    {
        for (int i = 0; i < number; i++)
        {
            GameObject wizBall = null;

            // For example, number 4 spawns balls at shootPointsD[0] to [3], while counts above 5
            // match no set and spawn nothing.
            if (number < 3)
                wizBall = Instantiate(wizBallInstance, shootPointsAB[i].position, shootPointsAB[i].rotation) as GameObject;

            else if (number == 3)
                wizBall = Instantiate(wizBallInstance, shootPointsC[i].position, shootPointsC[i].rotation) as GameObject;

            else if (number == 4)
                wizBall = Instantiate(wizBallInstance, shootPointsD[i].position, shootPointsD[i].rotation) as GameObject;

            else if (number == 5)
                wizBall = Instantiate(wizBallInstance, shootPointsE[i].position, shootPointsE[i].rotation) as GameObject;

            if (wizBall == null)
                continue;

            WizBall ball = wizBall.GetComponent<WizBall>();
            ball.SetOwner(owner);
            NetworkServer.Spawn(wizBall);
        }

        RpcWizTrapLaunch();
    }

    [ClientRpc]
    void RpcWizTrapLaunch()
    {
        audioSource.Play();
        Destroy(gameObject, destroyDelay);
    }
}
