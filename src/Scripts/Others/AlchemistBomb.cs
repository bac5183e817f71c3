using UnityEngine;
using UnityEngine.Networking;

public class AlchemistBomb : NetworkBehaviour
{
	public AudioClip alchemistBombSound;			// 연금술사 폭탄 음향 리소스

	public GameObject bombInstance;					// 폭탄 프리팹
	public Transform shootPoint;					// 폭탄을 생성할 위치
	public MeshRenderer daggerMeshRenderer;			// 프리팹 내 메쉬 랜더러 컴포넌트

	private AudioSource audioSource;				// 연금술사 음향 컴포넌트
	private NetworkAnimator networkAnimator;		// 연금술사 네트워크 애니메이터 컴포넌트

	public override void PreStartClient() {
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
	}

	/// <summary>
	/// Animation event: the sound plays on every client, and only the local player asks the server
	/// for a bomb.
	/// </summary>
	void Bomb() {
		networkAnimator.animator.ResetTrigger("IsBombing");

		audioSource.clip = alchemistBombSound;
		audioSource.Play();

		if(isLocalPlayer)
			CmdBomb();
	}

	// 폭탄 시전 시 표현 함수 - 모션 중 이벤트
	void BombBegin() {
		daggerMeshRenderer.enabled = false;

		// 함수 중복 예방
		if(IsInvoking("BombEnd"))
			CancelInvoke("BombEnd");
		// The dagger stays hidden for 1.4 s, then BombEnd restores it.
		Invoke("BombEnd", 1.4f);
	}

	// 시전 시 표현 해제 함수 - Invoke Repeating 함수
	void BombEnd() {
		daggerMeshRenderer.enabled = true;

		// 함수 중복 예방
		if(IsInvoking("BombEnd"))
			CancelInvoke("BombEnd");
	}

	[Command]
	void CmdBomb() {
		GameObject bomb = Instantiate(bombInstance, shootPoint.position, shootPoint.rotation) as GameObject;
		// The owner is set before Spawn, on the server copy.
		bomb.GetComponent<Bomb>().SetOwner(transform.name);
		NetworkServer.Spawn(bomb);
	}

	// 애니메이션 - 네트워크로 반영, 상대방 측에서 실행됨
	void Animating() {
		// Reached only from SetBomb when the passed time is exactly 0f.
		networkAnimator.SetTrigger("IsBombing");
	}

	// 애니메이션 실행 함수 - PlayerEffect에서 전달
	public void SetBomb(float bombTm) {
		// IsBombing Trigger 작동으로 애니메이션을 실행시킨다.
		if(bombTm == 0f)
			Animating();
	}
}
