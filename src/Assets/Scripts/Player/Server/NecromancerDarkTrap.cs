/*
 * Casts the dark trap in two steps. SetDarkTrap, given a zero timer, fires the IsTrapping trigger
 * and stores the target point raised to darkTrapHeight. CastDarkTrap later clears the trigger and,
 * on the owning client, sends that point to the server, which spawns the trap tagged with the
 * caster's name.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NecromancerDarkTrap : NetworkBehaviour
{
    public GameObject darkTrap;
    public float darkTrapHeight;

    NetworkAnimator networkAnimator;
    Vector3 darkTrapPosition;
    
    public override void PreStartClient()
    {
        networkAnimator = GetComponent<NetworkAnimator>();
        darkTrapPosition = Vector3.zero;
    }

    void CastDarkTrap()
    {
        networkAnimator.animator.ResetTrigger("IsTrapping");

        // The point travels as a command argument because only the owning client's copy of this
        // component stored it.
        if (isLocalPlayer)
            CmdCastDarkTrap(darkTrapPosition);
    }

    [Command]
    void CmdCastDarkTrap(Vector3 darkTrapPos)
    {
        GameObject spawnedDarkTrap = Instantiate(darkTrap, darkTrapPos, Quaternion.identity) as GameObject;
        DarkTrap darkTrapScript = spawnedDarkTrap.GetComponent<DarkTrap>();
        darkTrapScript.SetDarkTrapOwner(transform.name);

        NetworkServer.Spawn(spawnedDarkTrap);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsTrapping");
    }

    public void SetDarkTrap(float darkTrapTm, Vector3 darkTrapPos)
    {
        if (darkTrapTm == 0)
        {
            Animating();

            darkTrapPosition = darkTrapPos;
            darkTrapPosition.y = darkTrapHeight;
        }
    }
}
