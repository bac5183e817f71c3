/*
 * Controls the warrior player's shield block. SetBlock drives the animator's IdleTime float.
 * CheckBlocking reports whether an attack from a given point is blocked: the Block state must be
 * active, the warrior not stunned, and the point inside the horizontal block cone. A blocked hit
 * plays the shield sound on clients through a ClientRpc.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WarriorBlock : NetworkBehaviour {
	public AudioClip shieldHitSound; // 盾牌擊中音效
	public float blockAngle; // 防禦角度

	private Animator animator; // 動畫元件
	private AudioSource audioSource; // 音效播放元件
	private PlayerEffect playerEffect; // 玩家效果控制元件

	// 在Client更新前呼叫
	public override void PreStartClient () {
		animator = GetComponent<Animator> ();
		audioSource = GetComponent<AudioSource> ();
		playerEffect = GetComponent<PlayerEffect> ();
	}

	// 設置防禦
	public void SetBlock (float idleTime) {
		Animating (idleTime);
	}

	// 防禦動畫
	private void Animating (float idleTime) {
		// Goes to the local Animator, not a NetworkAnimator, so only this instance's parameter
		// changes.
		animator.SetFloat ("IdleTime", idleTime);
	}

	// 檢查防禦
	public bool CheckBlocking (Vector3 attackPoint) {
		// Being stunned cancels the block even while the Block animation state is still playing on
		// layer 0.
		if (CheckCurrentAnimatorState ("Block") && !playerEffect.CheckStun()) {
			Vector3 direction = attackPoint - transform.position; // 攻擊點與防禦者的向量
			// Flattening ignores height, so with blockAngle 180 any point in front of the
			// warrior's facing plane is blocked.
			direction.y = 0.0f;

			if (Vector3.Angle (transform.forward, direction) < blockAngle / 2.0f) { // 在防禦角度內
				// A UNet ClientRpc is sent from the server, so the sound reaches clients when
				// CheckBlocking runs there.
				RpcPlayShieldHitSound ();
				return true;
			}
		}

		return false;
	}

	// 檢查動畫狀態
	private bool CheckCurrentAnimatorState (string name) {
		return animator.GetCurrentAnimatorStateInfo (0).IsName (name);
	}

	// 在Client播放盾牌擊中聲
	[ClientRpc]
	private void RpcPlayShieldHitSound () {
		audioSource.clip = shieldHitSound; // 更換音效
		audioSource.Play (); // 播放音效
	}
}
