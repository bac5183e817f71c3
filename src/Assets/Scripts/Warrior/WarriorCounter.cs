/*
 * Starts the warrior's counter stance through a networked animator trigger when the controller
 * passes a zero skill timer. While the animator is in the Counter state, CheckCounter reports
 * whether an attack point falls inside the frontal arc, and if so tells every client to play the
 * counter sound.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WarriorCounter : NetworkBehaviour 
{
	public AudioClip warriorCounterSound;	// 反擊音效
	public AudioClip warriorCounterItSound;	// 反擊音效

	/// <summary>
	/// This is the full width of the arc. For example, 90 accepts attacks within 45 degrees of
	/// either side of facing.
	/// </summary>
	public float counterAngle;			// 反擊防禦成功角度

	private AudioSource audioSource;	// 音效源
	private NetworkAnimator networkAnimator;	// 網路動畫器

	public override void PreStartClient ()
	{
		audioSource = GetComponent<AudioSource> ();
		networkAnimator = GetComponent<NetworkAnimator> ();
	}

	public void SetCounter ( float counterTm )
	{
		// The controller sets the timer to zero only on the frame the skill fires, so the trigger
		// is set once per use.
		if ( counterTm == 0.0f )
		{
			Animating ();
		}
	}

	private void Animating ()
	{
		networkAnimator.SetTrigger ( "IsCountering" );
	}

	// 反擊成功條件
	private void Counter ()
	{
		// Resetting the trigger stops a leftover trigger from starting the counter animation
		// again.
		networkAnimator.animator.ResetTrigger ( "IsCountering" );

		// 變更音效
		audioSource.clip = warriorCounterSound;
		audioSource.Play ();
	}

	// 反擊防禦成功機制
	public bool CheckCounter ( Vector3 attackPoint )
	{
		// 只在反擊動畫區間反應
		if ( CheckCurrentAnimatorState ( "Counter" ) )
		{
			// 於反擊範圍內
			Vector3 attackVector = attackPoint - transform.position;
			attackVector.y = 0.0f;
			// The vertical difference was zeroed, so only the horizontal direction of the attack
			// is compared with the facing direction.
			if ( Vector3.Angle ( transform.forward, attackVector ) < ( counterAngle / 2.0f ) )
			{
				// A ClientRpc, so this call takes effect only when CheckCounter runs on the
				// server.
				RpcPlayCounterItSound ();

				return true;
			}
		}

		return false;
	}

	private bool CheckCurrentAnimatorState ( string name )
	{
		return networkAnimator.animator.GetCurrentAnimatorStateInfo ( 0 ).IsName ( name );
	}

	[ ClientRpc ]
	private void RpcPlayCounterItSound ()
	{
		// 變更音效
		audioSource.clip = warriorCounterItSound;
		audioSource.Play ();
	}
}
