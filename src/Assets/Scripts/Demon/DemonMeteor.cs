/*
 * Handles the meteor skill in two steps. SetMeteor, on a timer of 0, fires the animation trigger
 * and stores the target ground point. CastMeteor later plays the sound, and the local player sends
 * the stored point to the server. CmdCastMeteor spawns the meteor at meteorHeight, owned by the
 * caster.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DemonMeteor : NetworkBehaviour {
	public AudioClip meteorSound;
	public GameObject meteorInstance;
	public Transform meteorHitTransform;
	public float meteorHeight;

	private AudioSource audioSource;
	private NetworkAnimator networkAnimator;
	private Vector3 meteorHitPosition;

	public override void PreStartClient() {
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		meteorHitPosition = Vector3.zero;
	}
	void CastMeteor() {
		networkAnimator.animator.ResetTrigger("IsMeteoring");
		audioSource.clip = meteorSound;
		audioSource.Play();
		if (!isLocalPlayer) {
			return;
		}
		CmdCastMeteor(meteorHitPosition);
	}

	[Command]
	void CmdCastMeteor(Vector3 meteorHitPos) {
		// Offsets by meteorHitTransform's local x/z so that point sits above the target. Example:
		// target (5,0,3) with local offset (1,_,0) spawns at x 4, z 3, using identity rotation.
		Vector3 meteorDestination = new Vector3(meteorHitPos.x - meteorHitTransform.localPosition.x, meteorHeight, meteorHitPos.z - meteorHitTransform.localPosition.z);
		GameObject spawnedMeteor = Instantiate(meteorInstance, meteorDestination, Quaternion.identity) as GameObject;
		Meteor meteorScript = spawnedMeteor.GetComponent<Meteor>();

		meteorScript.SetOwner(transform.name);
		NetworkServer.Spawn(spawnedMeteor);
	}
	void Animating() {
		networkAnimator.SetTrigger("IsMeteoring");
	}
	public void SetMeteor(float meteorTm, Vector3 meteorHitPos) {
		if (meteorTm == 0) {
			Animating();
			// CastMeteor reads this stored value, so the target is fixed on the cast frame.
			meteorHitPosition = meteorHitPos;
		}
	}
}
