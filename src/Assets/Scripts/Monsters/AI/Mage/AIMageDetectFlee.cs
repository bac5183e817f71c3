/*
 * Drives the mage's flee behaviour from a child trigger volume on the server. While a non-trigger
 * Player collider stays inside, SetFleeBegin is called each physics step. When it leaves,
 * SetFleeOver is called. Monsters never cause fleeing.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIMageDetectFlee : NetworkBehaviour
{
	private AIMageAttack aiMageAttack;
	void Start()
	{
		aiMageAttack = GetComponentInParent<AIMageAttack>();
	}

    [ServerCallback]
    private void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active) return;
        // Trigger colliders are ignored, so only a player's physical collider starts flight.
        if (other.isTrigger) return;
        if (other.CompareTag("Player"))
			aiMageAttack.SetFleeBegin(other.gameObject);

	}

    [ServerCallback]
    private void OnTriggerExit(Collider other)
    {
        // The exit is only acted on by SetFleeOver while the mage is in Flee and the player is its
        // current target.
        if (!NetworkServer.active) return;
        if (other.isTrigger) return;
        if (other.CompareTag("Player"))
			aiMageAttack.SetFleeOver(other.gameObject);
	}
    #region UNet Command

    /// <summary>
    /// UNet requires this function even it is blank.
    /// </summary>
    private void UNetVersion()
    {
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
