/*
 * Runs the warrior's charge skill on the local player: the controller calls SetCharge with the
 * shared skill timer every frame, and a value of zero starts a charge. Update and FixedUpdate both
 * use CalcCharging to ease speed up toward maxChargeSpeed while chargeTime plus chargeBreakTime is
 * below chargeDuration, and to ease it back down after that. FixedUpdate moves the rigidbody
 * forward. The first qualifying collision ends the charge by setting chargeBreakTime to
 * chargeDuration. It then asks the server to stun the struck player, expire a struck summon, or
 * stun the warrior itself. Commands and RPCs carry stun, venom damage and the start effects across
 * the network.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WarriorCharge : NetworkBehaviour 
{
	public AudioClip warriorChargeSound;		// 衝鋒音效
	public AudioClip warriorChargeHitSound;		// 衝撞音效

	public ParticleSystem chargeEffect;			// 衝鋒特效

	public float maxChargeSpeed;				// 衝鋒時的最大速度
	public float chargeSmoothTime;				// 衝鋒後提速與降速的過渡時間
	public float stunDuration;					// 戰士衝撞造成的眩暈時間
	public float chargeDuration;				// 戰士衝撞技能的距離(單位時間距離)

	private Rigidbody rigbody;
	private Animator animator;					// 動畫器
	private AudioSource audioSource;			// 音效源
	private PlayerEffect playerEffect;			// 玩家特效腳本

	/// <summary>
	/// Changed only through SmoothDamp and reset to zero by ClearCharge, so it carries momentum
	/// from one frame to the next.
	/// </summary>
	private float chargeSpeed;					// 當前衝鋒的速度
	/// <summary>
	/// Zero while the charge is driven by SetCharge. Once set to chargeDuration by a collision or
	/// ClearCharge, SetCharge no longer updates chargeTime until a zero timer arrives.
	/// </summary>
	private float chargeBreakTime;				// 戰士衝撞技能的休息時間(剩餘的休息時間)
	/// <summary>
	/// Copied from the controller's skill timer, so it counts seconds since the skill fired. For
	/// example, with a chargeDuration of 0.5 the warrior speeds up for the first 0.5 s and then
	/// slows down.
	/// </summary>
	private float chargeTime;					// 戰士衝撞的時間
	/// <summary>
	/// Blocks collision handling before the first SetCharge call and after a hit, so a second
	/// contact during the same charge does nothing.
	/// </summary>
	private bool isChargeExpired;				// (衝鋒但是技能時間結束了)來避免衝鋒碰撞時間結束的東西狀態會繼續碰撞

	public override void PreStartClient ()
	{
		rigbody = GetComponent<Rigidbody> ();
		animator = GetComponent<Animator> ();
		playerEffect = GetComponent<PlayerEffect> ();
		audioSource = GetComponent<AudioSource> ();

		chargeSpeed = 0.0f;
		chargeBreakTime = 0.0f;
		chargeTime = 0.0f;
		// Starting as expired keeps collisions from stunning anyone before the controller has
		// called SetCharge.
		isChargeExpired = true;
	}

	private void Update ()
	{
		if ( !isLocalPlayer ) 
		{
			return;
		}

		// 衝鋒冷卻中
		if ( chargeBreakTime > 0.0f )
		{
			// During the break, chargeTime is held at zero so the sum stays exactly
			// chargeDuration. CalcCharging then decelerates and Animating clears IsCharging.
			chargeTime = 0.0f;

			CalcCharging ();		// 衝鋒移動
			Animating ();			// 播放動畫
		}
	}

	private void FixedUpdate ()
	{
		if ( isLocalPlayer ) 
		{
			// The step uses Time.fixedDeltaTime inside CalcCharging, which matches the fixed-step
			// rate.
			rigbody.MovePosition ( rigbody.position + CalcCharging () );
		}
	}

	// 碰到某種東西會打斷衝鋒動作
	private void OnCollisionEnter ( Collision collision )
	{
		// 尚未按下衝鋒(衝鋒技能已結束)/不是衝鋒動畫/已經眩暈了
		if ( isChargeExpired || !CheckCurrentAnimatorState ( "Charge" ) || playerEffect.CheckStun () )
		{
			return;
		}

		// 撞到會透過牆壁的子彈
		if ( collision.collider.name == "Arrow(Clone)" || collision.collider.name == "VenomousArrow(Clone)" || collision.collider.name == "FireBolt(Clone)" || collision.collider.name == "FireBall(Clone)" 
			|| collision.collider.name == "DarkBall(Clone)" || collision.collider.name == "DeathBall(Clone)" || collision.collider.name == "Dart(Clone)" || collision.collider.name == "Sling(Clone)"
			|| collision.collider.name == "FirePath(Clone)" || collision.collider.name == "Bomb(Clone)" || collision.collider.name == "Potion(Clone)" || collision.collider.name == "BounceBall(Clone)"
			|| collision.collider.name == "WoodArrow(Clone)" || collision.collider.name == "WizBall(Clone)" || collision.collider.GetComponent <WizWardTrigger> () != null || collision.collider.name == "DragonFire(Clone)"
			|| collision.collider.name == "IceSpike(Clone)" )
		{
			// Contact with any of these projectile names, or with a collider carrying
			// WizWardTrigger, leaves the charge running.
			return;
		}

		// 播放音效
		audioSource.clip = warriorChargeHitSound;
		// The hit sound plays on every instance, but only the owner issues the server commands
		// below.
		audioSource.Play ();

		if ( !isLocalPlayer )
		{
			return;
		}

		// 撞到玩家
		if ( collision.collider.CompareTag ( "Player" ) )
		{
			// 使對方眩暈
			CmdSetStun ( collision.collider.name );
		}
		else
		{
			// 撞到召喚物
			if ( collision.collider.CompareTag ( "Monster" ) )
			{
				// 殺死召喚物
				CmdCheckSummons ( collision.collider.name );
			}

			// Guards are expired by CmdCheckSummons without stunning the warrior. Any other
			// non-player object, including walls, stuns the warrior itself.
			if ( collision.collider.GetComponent <PlantGuard> () == null && collision.collider.GetComponent <WolfGuard> () == null && collision.collider.GetComponent <BearGuard> () == null )
			{
				// 撞到守衛以外的東西，自己眩暈
				CmdSetStun ( transform.name );
			}
		}

		// 結束衝鋒但是等到剩餘時間結束
		chargeBreakTime = chargeDuration;
		// The charge ends here, and chargeBreakTime keeps this state until a later SetCharge call
		// passes a zero timer.
		isChargeExpired = true;
	}

	// 計算衝鋒位移
	private Vector3 CalcCharging ()
	{
		// 衝鋒時間內加速至最大速度，否則減速至零
		float speedSmoothVelocity = 0.0f;
		// speedSmoothVelocity starts at zero on each call, so each call eases only from the stored
		// chargeSpeed.
		if ( chargeTime + chargeBreakTime < chargeDuration )
		{
			chargeSpeed = Mathf.SmoothDamp ( chargeSpeed, maxChargeSpeed, ref speedSmoothVelocity, chargeSmoothTime );
		}
		else
		{
			chargeSpeed = Mathf.SmoothDamp ( chargeSpeed, 0.0f, ref speedSmoothVelocity, chargeSmoothTime );
		}

		// The distance moved this step is passed in, and a positive result is sent to the server
		// as venom damage.
		int venomousDamage = playerEffect.CheckVenomous ( chargeSpeed * Time.fixedDeltaTime );
		if ( venomousDamage > 0 )
		{
			CmdChargeTakeVenomousDamage ( playerEffect.GetVenomousOwner (), venomousDamage );
		}

		return transform.forward * chargeSpeed * Time.fixedDeltaTime;
	}

	private void Animating ()
	{
		// A sum of exactly zero occurs only on the frame the skill fired, so the start animation
		// and effects run once per charge.
		if ( chargeTime + chargeBreakTime == 0.0f )
		{
			// 開始衝鋒動畫
			animator.SetBool ( "IsCharging", true );

			// This goes through the server so that every client plays the charge particles and
			// sound.
			CmdChargeClientEffect ();
		}
		else if ( chargeTime + chargeBreakTime >= chargeDuration )
		{
			// 取消endless的動畫
			animator.SetBool ( "IsCharging", false );
		}
	}

	private bool CheckCurrentAnimatorState ( string name )
	{
		// 判斷動畫狀態
		return animator.GetCurrentAnimatorStateInfo ( 0 ).IsName ( name );
	}

	public void SetCharge ( float chargeTm )
	{
		// 如果技能時間為零，技能冷卻時間歸零
		chargeBreakTime = ( chargeTm != 0.0f ) ? chargeBreakTime : 0.0f;
		// This runs every frame the break is zero, so chargeTime follows the rising skill timer
		// and the charge re-arms for collisions.
		if ( chargeBreakTime == 0.0f )
		{
			chargeTime = chargeTm;
			Animating ();
			isChargeExpired = false;
		}
	}

	[ Command ]
	private void CmdSetStun ( string name )
	{
		// Runs on the server and looks up the target by GameObject name, so names must be unique
		// in the scene.
		GameObject heroPlayer = GameObject.Find ( name );
		GargoyleCure gargoyleCure = heroPlayer.GetComponent <GargoyleCure> ();
		AIGargoyleCure aiGargoyleCure = heroPlayer.GetComponent <AIGargoyleCure> ();
		// If the target has an active gargoyle cure, the stun is turned back onto the charging
		// warrior.
		if ( ( gargoyleCure != null && gargoyleCure.CheckCure () ) || ( aiGargoyleCure != null && aiGargoyleCure.CheckCure () ) )
		{
			heroPlayer = transform.gameObject;
		}

		PlayerEffect playerEffect = heroPlayer.GetComponent <PlayerEffect> ();
		AIEffect aiEffect = heroPlayer.GetComponent <AIEffect> ();
		// Human players are stunned through PlayerEffect and AI heroes through AIEffect.
		if ( playerEffect != null )
		{
			playerEffect.SetStun ( stunDuration );
		}
		else
		{
			aiEffect.SetStun ( stunDuration );
		}
	}

	[ Command ]
	private void CmdChargeClientEffect ()
	{
		RpcChargeClientEffect ();
	}

	[ ClientRpc ]
	private void RpcChargeClientEffect ()
	{
		if ( chargeEffect.isStopped )
		{
			chargeEffect.Play ();
		}

		audioSource.clip = warriorChargeSound;
		audioSource.Play ();
	}

	[ Command ]
	private void CmdChargeTakeVenomousDamage ( string name, int damage )
	{
		// 如果使用者死亡，給予名字給攻擊者增加殺敵數
		if ( GetComponent <PlayerHealth> ().TakeDamage ( damage ) && name != string.Empty )
		{
			// A kill is credited only when TakeDamage reports true and the venom owner's name was
			// non-empty and still found. A player score takes priority over an AI score.
			GameObject owner = GameObject.Find ( name );
			if ( owner != null )
			{
				PlayerScore playerScore = owner.GetComponent <PlayerScore> ();
				AIScore aiScore = owner.GetComponent <AIScore> ();
				if ( playerScore != null )
				{
					playerScore.AddKill ();
				}
				else if ( aiScore != null )
				{
					aiScore.AddKill ();
				}
			}
		}
	}

	public void ClearCharge ()
	{
		// Putting the charge into its break state makes Update decelerate and cancel the charge
		// animation, and the zero speed stops movement at once.
		chargeBreakTime = chargeDuration;
		chargeSpeed = 0.0f;
	}

	[ Command ]
	private void CmdCheckSummons ( string name )
	{
		// Only the first matching component type is expired. Guards receive the CHANGE value
		// rather than a plain expiry.
		GameObject summons = GameObject.Find ( name );
		if ( summons == null )
		{
			return;
		}

		if ( summons.GetComponent <QuakeTotem> () != null )
		{
			summons.GetComponent <QuakeTotem> ().SetExpired ();
		}
		else if ( summons.GetComponent <FireTotem> () != null )
		{
			summons.GetComponent <FireTotem> ().SetExpired ();
		}
		else if ( summons.GetComponent <ShockTotem> () != null )
		{
			summons.GetComponent <ShockTotem> ().SetExpired ();
		}
		else if ( summons.GetComponent <JokerDuplication> () != null )
		{
			summons.GetComponent <JokerDuplication> ().SetExpired ();
		}
		else if ( summons.GetComponent <PlantGuard> () != null )
		{
			summons.GetComponent <PlantGuard> ().SetExpired ( (int)EnumSet.SummonChange.CHANGE );
		}
		else if ( summons.GetComponent <WolfGuard> () != null )
		{
			summons.GetComponent <WolfGuard> ().SetExpired ( (int)EnumSet.SummonChange.CHANGE );
		}
		else if ( summons.GetComponent <BearGuard> () != null )
		{
			summons.GetComponent <BearGuard> ().SetExpired ( (int)EnumSet.SummonChange.CHANGE );
		}
	}
}
