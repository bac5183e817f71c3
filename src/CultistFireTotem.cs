using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Player cultist fire totem. The controller starts the animation and a server command spawns the
/// totem.
/// </summary>
public class CultistFireTotem : NetworkBehaviour
{
    public AudioClip cultistTotemSound; //cultist totem sound

    public GameObject fireTotemInstance; //fire totem instance
    public Transform totemPoint; //totem point
    public float fireTotemHeight; //height of totem

    private AudioSource audioSource; //audio component
    private NetworkAnimator networkAnimator; //network animator component

    private int order; //order

    public override void PreStartClient()
    {
        //get audio source component
        audioSource = GetComponent<AudioSource>();

        //get network animator component
        networkAnimator = GetComponent<NetworkAnimator>();

        //initialize order
        order = 0;
    }

    public void SetFireTotem(float fireTotemTm)
    {
        //if timer of totem is zero
        if (fireTotemTm == 0.0f)
        {
            // Fires only for exactly 0.0, the value the controller sets in the frame a cast is
            // released. One trigger is sent per cast.
            Animating(); //run animating method
        }
    }

    void Animating()
    {
        //set trigger of fire totem animation
        networkAnimator.SetTrigger("IsFireToteming");
    }

    void FireTotem()
    {
        //reset animator trigger of fire totem animation
        networkAnimator.animator.ResetTrigger("IsFireToteming");
        networkAnimator.animator.ResetTrigger("IsAttacking");

        //set sound of cultist totem
        audioSource.clip = cultistTotemSound;
        audioSource.Play();

        //if this script instance belongs to client
        if (isLocalPlayer)
        {
            // Every instance plays the sound, but only the owning client asks the server to spawn,
            // so each cast makes one totem.
            CmdSetFireTotem(); //call set fire totem command
        }
    }

    /// <summary>
    /// order only advances here on the server, so names such as owner plus "FireTotem0", then
    /// "FireTotem1", stay distinct per owner.
    /// </summary>
    [Command]
    void CmdSetFireTotem()
    {
        //create fire totem instance
        GameObject totemInstance = Instantiate(fireTotemInstance, new Vector3(transform.position.x, fireTotemHeight, transform.position.z), Quaternion.LookRotation(totemPoint.up)) as GameObject;

        //set owner name of totem instance
        totemInstance.GetComponent<FireTotem>().SetOwner(transform.name);

        //spawn totem instance
        NetworkServer.Spawn(totemInstance);

        //set unique name
        totemInstance.GetComponent<FireTotem>().SetUniqueName(transform.name + "FireTotem" + order);

        //update order
        order++;
    }
}
