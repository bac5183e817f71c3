/*
 * When the controller passes a timer of 0, SetFirePath asks the server to spawn a FirePath prefab
 * at the caster's x/z, at height 0.1, with the caster's rotation. The path is tagged with the
 * owner's name and its sound plays on all clients. LoseFirePathServer makes each client scan
 * FirePath-tagged objects and stop at the first one whose CheckLoseFirePath accepts this owner.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DemonFirePath : NetworkBehaviour {
	public GameObject firePath;
	public AudioClip demonFirePathSound;

	private AudioSource audioSource;

	public override void PreStartClient() {
		audioSource = GetComponent<AudioSource>();
	}
	public void SetFirePath(float firePathTm) {
		if (firePathTm == 0) {
			CmdSetFirePath();
		}
	}
	[Command]
	void CmdSetFirePath() {
		GameObject firePathInstance = Instantiate(firePath, new Vector3(transform.position.x, 0.1f, transform.position.z), transform.rotation) as GameObject;
		FirePath firePathScript = firePathInstance.GetComponent<FirePath>();

		// The owner is set before Spawn, so the path knows its caster from the start.
		firePathScript.SetOwner(transform.name);
		NetworkServer.Spawn(firePathInstance);
		RpcFirePathSound();
	}
	public void LoseFirePathServer() {
		RpcLoseFirePath();
	}
	[ClientRpc]
	void RpcLoseFirePath() {
		GameObject[] firePathObjects = GameObject.FindGameObjectsWithTag("FirePath");

		foreach (GameObject firePathObject in firePathObjects) {
			FirePath firePathScript = firePathObject.GetComponent<FirePath>();
			if (firePathScript.CheckLoseFirePath(transform.name)) {
				break;
			}
		}
	}
	[ClientRpc]
	void RpcFirePathSound() {
		audioSource.clip = demonFirePathSound;
		audioSource.Play();
	}
}
